// Stand-in for the host program (Siemens.Automation.Vci.Storage.BL, .BusinessLogic), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Util;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.Storage.BL
{
    public class FingerprintRecord
    {
        public FingerprintRecord(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public override bool Equals(object obj)
        {
            return obj is FingerprintRecord other && other.Name == Name && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return ((Name ?? string.Empty) + "\u0001" + (Value ?? string.Empty)).GetHashCode();
        }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }

    public struct History
    {
        private readonly IList<FingerprintRecord> m_FingerprintRecords;

        public History(int counter, string fileHashValue, IList<FingerprintRecord> fingerprintRecords)
        {
            Counter = counter;
            FileHashValue = fileHashValue;
            m_FingerprintRecords = (fingerprintRecords ?? new FingerprintRecord[0]).ToList().AsReadOnly();
        }

        public int Counter { get; }

        public string FileHashValue { get; }

        public IList<FingerprintRecord> FingerprintRecords => m_FingerprintRecords ?? new FingerprintRecord[0];
    }

    public interface IWorkspaceDataBindingSupport
    {
        IPropertyAdapter RootPathAdapter { get; }
    }

    public interface IWorkspaceSupportProvider
    {
        IWorkspaceDataBindingSupport DataBindingSupport { get; }
    }

    public interface IWorkspaceEntryDataBindingSupport
    {
        IPropertyAdapter RelativePathAdapter { get; }
    }

    public interface IWorkspaceEntrySupportProvider
    {
        IWorkspaceEntryDataBindingSupport DataBindingSupport { get; }
    }

    public interface IWorkspace : IServiceProvider
    {
        IWorkspaceSupportProvider WorkspaceSupportProvider { get; }

        VciAddIn ConfiguredVciAddIn { get; set; }

        bool TryGetWorkspaceEntryForObject(Guid objectGuid, out IWorkspaceEntry workspaceEntry);

        event EventHandler WorkspaceEntryAddedOrDeleted;
    }

    public interface IWorkspaceEntry
    {
        Guid ObjectGuid { get; }

        IBrowsable LinkedObject { get; }

        IWorkspaceEntrySupportProvider WorkspaceEntrySupportProvider { get; }

        History GetExportHistory();

        History GetImportHistory();

        event EventHandler WorkspaceEntryChanged;
    }

    // The stand-in workspace: a root folder, entries (object Guid -> path relative to the root) and their histories.
    public class StandInWorkspace : IWorkspace, IWorkspaceSupportProvider, IWorkspaceDataBindingSupport
    {
        private readonly Dictionary<Guid, StandInWorkspaceEntry> m_Entries = new Dictionary<Guid, StandInWorkspaceEntry>();
        private readonly SimplePropertyAdapter m_RootPathAdapter;
        private VciAddIn m_ConfiguredVciAddIn = new VciAddIn("", ""); // none configured: the empty add-in
        private int m_HistoryCounter;

        public StandInWorkspace()
        {
            m_RootPathAdapter = new SimplePropertyAdapter("RootPath", this, typeof(string), null);
        }

        public List<VciAddIn> InstalledAddIns { get; } = new List<VciAddIn>();

        public IWorkspaceSupportProvider WorkspaceSupportProvider => this;

        IWorkspaceDataBindingSupport IWorkspaceSupportProvider.DataBindingSupport => this;

        public IPropertyAdapter RootPathAdapter => m_RootPathAdapter;

        public string RootPath
        {
            get { return m_RootPathAdapter.PropertyValue as string; }
            set { m_RootPathAdapter.PropertyValue = value; }
        }

        public VciAddIn ConfiguredVciAddIn
        {
            get { return m_ConfiguredVciAddIn; }
            set
            {
                if (!Equals(m_ConfiguredVciAddIn, value))
                {
                    m_ConfiguredVciAddIn = value;
                }
            }
        }

        public event EventHandler WorkspaceEntryAddedOrDeleted;

        public IEnumerable<IWorkspaceEntry> Entries => m_Entries.Values.ToList();

        public bool TryGetWorkspaceEntryForObject(Guid objectGuid, out IWorkspaceEntry workspaceEntry)
        {
            workspaceEntry = m_Entries.TryGetValue(objectGuid, out StandInWorkspaceEntry entry) ? entry : null;
            return workspaceEntry != null;
        }

        // The entry keeps the innermost object (wrappers are peeled off); an existing entry of the object is repointed.
        public IWorkspaceEntry CreateEntry(IBrowsable linkedObject, Guid objectGuid, string relativePath)
        {
            linkedObject = VciBrowsableWrapperBase.Unwrap(linkedObject) as IBrowsable ?? linkedObject;
            if (m_Entries.TryGetValue(objectGuid, out StandInWorkspaceEntry existing))
            {
                existing.LinkedObject = linkedObject ?? existing.LinkedObject;
                existing.RelativePath = relativePath;
                return existing;
            }
            var entry = new StandInWorkspaceEntry(this, linkedObject, objectGuid, relativePath);
            m_Entries.Add(objectGuid, entry);
            WorkspaceEntryAddedOrDeleted?.Invoke(this, EventArgs.Empty);
            return entry;
        }

        public void DeleteEntry(IWorkspaceEntry workspaceEntry)
        {
            if (workspaceEntry != null && m_Entries.TryGetValue(workspaceEntry.ObjectGuid, out StandInWorkspaceEntry entry) && ReferenceEquals(entry, workspaceEntry))
            {
                m_Entries.Remove(workspaceEntry.ObjectGuid);
                WorkspaceEntryAddedOrDeleted?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RecordExport(IWorkspaceEntry workspaceEntry, string md5, IList<FingerprintRecord> fingerprintRecords)
        {
            ((StandInWorkspaceEntry)workspaceEntry).SetHistory(true, new History(++m_HistoryCounter, md5, fingerprintRecords));
        }

        public void RecordImport(IWorkspaceEntry workspaceEntry, string md5, IList<FingerprintRecord> fingerprintRecords)
        {
            ((StandInWorkspaceEntry)workspaceEntry).SetHistory(false, new History(++m_HistoryCounter, md5, fingerprintRecords));
        }

        // Full path of the entry's file, or null when the root or the relative path is not set.
        public string FullPath(IWorkspaceEntry workspaceEntry)
        {
            string relative = (workspaceEntry as StandInWorkspaceEntry)?.RelativePath;
            if (string.IsNullOrEmpty(RootPath) || string.IsNullOrEmpty(relative))
            {
                return null;
            }
            return Path.GetFullPath(Path.Combine(RootPath, relative.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar)));
        }

        // Stand-in: make listeners recompute the entry's state.
        public void RaiseEntryChanged(IWorkspaceEntry workspaceEntry)
        {
            (workspaceEntry as StandInWorkspaceEntry)?.RaiseChanged();
        }

        public object GetService(Type serviceType)
        {
            return serviceType != null && serviceType.IsInstanceOfType(this) ? this : null;
        }
    }

    public class StandInWorkspaceEntry : IWorkspaceEntry, IWorkspaceEntrySupportProvider, IWorkspaceEntryDataBindingSupport
    {
        private readonly SimplePropertyAdapter m_RelativePathAdapter;
        private History? m_ExportHistory;
        private History? m_ImportHistory;

        internal StandInWorkspaceEntry(StandInWorkspace workspace, IBrowsable linkedObject, Guid objectGuid, string relativePath)
        {
            Workspace = workspace;
            LinkedObject = linkedObject;
            ObjectGuid = objectGuid;
            m_RelativePathAdapter = new SimplePropertyAdapter("RelativePath", this, typeof(string), relativePath);
            m_RelativePathAdapter.PropertyChanged += (sender, e) => RaiseChanged();
        }

        public StandInWorkspace Workspace { get; }

        public Guid ObjectGuid { get; }

        public IBrowsable LinkedObject { get; internal set; }

        public string RelativePath
        {
            get { return m_RelativePathAdapter.PropertyValue as string; }
            set { m_RelativePathAdapter.PropertyValue = value; }
        }

        public IWorkspaceEntrySupportProvider WorkspaceEntrySupportProvider => this;

        IWorkspaceEntryDataBindingSupport IWorkspaceEntrySupportProvider.DataBindingSupport => this;

        public IPropertyAdapter RelativePathAdapter => m_RelativePathAdapter;

        public History GetExportHistory()
        {
            return m_ExportHistory ?? new History(0, null, null);
        }

        public History GetImportHistory()
        {
            return m_ImportHistory ?? new History(0, null, null);
        }

        public event EventHandler WorkspaceEntryChanged;

        internal void SetHistory(bool export, History history)
        {
            if (export)
            {
                m_ExportHistory = history;
            }
            else
            {
                m_ImportHistory = history;
            }
            RaiseChanged();
        }

        internal void RaiseChanged()
        {
            WorkspaceEntryChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return ObjectGuid + " -> " + RelativePath;
        }
    }
}

namespace Siemens.Automation.Vci.Storage.BL.BusinessLogic
{
    public interface IWorkspaceStorageQueryHelper
    {
        IWorkspaceEntry[] GetAllWorkspaceEntriesConnectedToFile(ISafeRelativeFilePath relativePath, IWorkspace workspace);

        IEnumerable<IWorkspaceEntry> GetAllWorkspaceEntriesConnectedToFileInSameTarget(ISafeRelativeFilePath relativePath, IWorkspace workspace, IBrowsable target);

        bool ObjectLinkedToWorkspaceEntryExists(IWorkspaceEntry workspaceEntry);
    }

    public class WorkspaceStorageQueryHelper : IWorkspaceStorageQueryHelper, IDlc
    {
        private static string Normalize(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').Trim('/');
        }

        public IWorkspaceEntry[] GetAllWorkspaceEntriesConnectedToFile(ISafeRelativeFilePath relativePath, IWorkspace workspace)
        {
            if (relativePath == null || !(workspace is StandInWorkspace standIn))
            {
                return new IWorkspaceEntry[0];
            }
            string wanted = Normalize(relativePath.RelativePath);
            return standIn.Entries.Where(e => string.Equals(Normalize(e.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.PropertyValue as string), wanted, StringComparison.Ordinal)).ToArray();
        }

        public IEnumerable<IWorkspaceEntry> GetAllWorkspaceEntriesConnectedToFileInSameTarget(ISafeRelativeFilePath relativePath, IWorkspace workspace, IBrowsable target)
        {
            object targetProject = target?.GetService(typeof(ICorePersistence));
            return GetAllWorkspaceEntriesConnectedToFile(relativePath, workspace).Where(e =>
            {
                object project = e.LinkedObject?.GetService(typeof(ICorePersistence));
                return targetProject == null || project == null || ReferenceEquals(project, targetProject);
            }).ToList();
        }

        public bool ObjectLinkedToWorkspaceEntryExists(IWorkspaceEntry workspaceEntry)
        {
            return workspaceEntry?.LinkedObject != null && !workspaceEntry.LinkedObject.IsDeleted;
        }
    }
}
