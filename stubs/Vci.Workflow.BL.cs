// Stand-in for the host program (Siemens.Automation.Vci.Workflow.BL, .CommandData, .CompilerServices, .Logging), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.CommonServices.FeedbackService;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util;
using Siemens.Automation.Vci.Util.BusinessLogic;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;
using Siemens.Automation.Vci.Workflow.BL.Logging;

namespace Siemens.Automation.Vci.Workflow.BL.CompilerServices
{
    public interface ICompileCallback
    {
        // True: compile the inconsistent object and go on.
        bool CompileBeforeAction(IBrowsable inconsistentObject);
    }
}

namespace Siemens.Automation.Vci.Workflow.BL
{
    public enum SyncAction
    {
        Import,
        Export,
        ExportToProject,
        ImportToWorkspace
    }

    public interface IConflictCallback
    {
        // True: overwrite (the file or the existing object) and go on.
        bool Overwrite(string conflictDescription);
    }

    public interface ICustomerAddInCallback
    {
        // True: go on without the add-in.
        bool ContinueAfterAddInError(VciAddIn addIn, string message);
    }

    public interface IBulkCompareCallback
    {
        // True: compare all of them.
        bool CompareAll(int count);
    }

    public interface ICompareToolMapping
    {
        // The compare program for the extension, or null to use the setting "Vci/Compare/Command".
        string GetCompareTool(string fileExtension);
    }

    // The answers a user would give in the dialogs to go on.
    public class DialogCallbacks : ICompileCallback, IConflictCallback, ICustomerAddInCallback, IBulkCompareCallback, ICompareToolMapping
    {
        public bool CompileBeforeAction(IBrowsable inconsistentObject)
        {
            return true;
        }

        public bool Overwrite(string conflictDescription)
        {
            return true;
        }

        public bool ContinueAfterAddInError(VciAddIn addIn, string message)
        {
            return true;
        }

        public bool CompareAll(int count)
        {
            return true;
        }

        public string GetCompareTool(string fileExtension)
        {
            return null;
        }
    }
}

namespace Siemens.Automation.Vci.Workflow.BL.CommandData
{
    public class CompareWSFileCommandData : ICommandData
    {
        public CompareWSFileCommandData(IEnumerable<IWorkspaceEntry> workspaceEntries, ICompareToolMapping compareToolMapping, ICompileCallback compileCallback, IBulkCompareCallback bulkCompareCallback)
        {
            WorkspaceEntries = (workspaceEntries ?? Enumerable.Empty<IWorkspaceEntry>()).ToArray();
            CompareToolMapping = compareToolMapping;
            CompileCallback = compileCallback;
            BulkCompareCallback = bulkCompareCallback;
        }

        public IWorkspaceEntry[] WorkspaceEntries { get; }
        public ICompareToolMapping CompareToolMapping { get; }
        public ICompileCallback CompileCallback { get; }
        public IBulkCompareCallback BulkCompareCallback { get; }
    }

    public class CompileCommandData : ICommandData
    {
        public CompileCommandData(IBrowsable[] browsables)
        {
            Browsables = browsables ?? new IBrowsable[0];
        }

        public IBrowsable[] Browsables { get; }
    }

    public class CreateWorkspaceEntryCommandData : ICommandData
    {
        public CreateWorkspaceEntryCommandData(IBrowsable linkedObject, ISafeRelativeFilePath relativePath, IWorkspace workspace)
        {
            LinkedObject = linkedObject;
            RelativePath = relativePath;
            Workspace = workspace;
        }

        public IBrowsable LinkedObject { get; }
        public ISafeRelativeFilePath RelativePath { get; }
        public IWorkspace Workspace { get; }
    }

    public class DeleteWorkspaceEntryCommandData : ICommandData
    {
        public DeleteWorkspaceEntryCommandData(IWorkspaceEntry[] workspaceEntries)
        {
            WorkspaceEntries = workspaceEntries ?? new IWorkspaceEntry[0];
        }

        public IWorkspaceEntry[] WorkspaceEntries { get; }
    }

    public class ExportMultipleCommandData : ICommandData
    {
        public ExportMultipleCommandData(IEnumerable<KeyValuePair<IBrowsable, ISafeDirectoryInfo>> itemsToExport, IWorkspace workspace, VciPersistentLogger logger,
            IConflictCallback conflictCallback, ICompileCallback compileCallback, ICustomerAddInCallback customerAddInCallback, IVciProgress<IBrowsable> progress, VciAddIn versionControlAddIn)
        {
            ItemsToExport = (itemsToExport ?? Enumerable.Empty<KeyValuePair<IBrowsable, ISafeDirectoryInfo>>()).ToArray();
            Workspace = workspace;
            Logger = logger;
            ConflictCallback = conflictCallback;
            CompileCallback = compileCallback;
            CustomerAddInCallback = customerAddInCallback;
            Progress = progress;
            VersionControlAddIn = versionControlAddIn;
        }

        public KeyValuePair<IBrowsable, ISafeDirectoryInfo>[] ItemsToExport { get; }
        public IWorkspace Workspace { get; }
        public VciPersistentLogger Logger { get; }
        public IConflictCallback ConflictCallback { get; }
        public ICompileCallback CompileCallback { get; }
        public ICustomerAddInCallback CustomerAddInCallback { get; }
        public IVciProgress<IBrowsable> Progress { get; }
        public VciAddIn VersionControlAddIn { get; }
    }

    public class GetVciAddInsCommandData : ICommandData
    {
    }

    public class ImportMultipleCommandData : ICommandData
    {
        public ImportMultipleCommandData(IBrowsable importTarget, IEnumerable<KeyValuePair<ISafeFileInfo, string>> filesToImport, IWorkspace workspace, VciPersistentLogger logger,
            IConflictCallback conflictCallback, IVciProgress<ISafeFileInfo> progress)
        {
            ImportTarget = importTarget;
            FilesToImport = (filesToImport ?? Enumerable.Empty<KeyValuePair<ISafeFileInfo, string>>()).ToArray();
            Workspace = workspace;
            Logger = logger;
            ConflictCallback = conflictCallback;
            Progress = progress;
        }

        public IBrowsable ImportTarget { get; }
        public KeyValuePair<ISafeFileInfo, string>[] FilesToImport { get; }
        public IWorkspace Workspace { get; }
        public VciPersistentLogger Logger { get; }
        public IConflictCallback ConflictCallback { get; }
        public IVciProgress<ISafeFileInfo> Progress { get; }
    }

    public class RefreshSyncStatusCommandData : ICommandData
    {
        public RefreshSyncStatusCommandData(IWorkspaceEntry workspaceEntry, ICompileCallback compileCallback)
        {
            WorkspaceEntry = workspaceEntry;
        }

        public IWorkspaceEntry WorkspaceEntry { get; }
    }

    public class SyncMultipleCommandData : ICommandData
    {
        public SyncMultipleCommandData(IEnumerable<KeyValuePair<IWorkspaceEntry, SyncAction>> itemsToSync, VciPersistentLogger logger, ICompileCallback compileCallback,
            ICustomerAddInCallback customerAddInErrorCallback, IVciProgress<IWorkspaceEntry> progress, VciAddIn versionControlAddIn)
        {
            ItemsToSync = (itemsToSync ?? Enumerable.Empty<KeyValuePair<IWorkspaceEntry, SyncAction>>()).ToArray();
            Logger = logger;
            CompileCallback = compileCallback;
            CustomerAddInErrorCallback = customerAddInErrorCallback;
            Progress = progress;
            VersionControlAddIn = versionControlAddIn;
        }

        public KeyValuePair<IWorkspaceEntry, SyncAction>[] ItemsToSync { get; }
        public VciPersistentLogger Logger { get; }
        public ICompileCallback CompileCallback { get; }
        public ICustomerAddInCallback CustomerAddInErrorCallback { get; }
        public IVciProgress<IWorkspaceEntry> Progress { get; }
        public VciAddIn VersionControlAddIn { get; }
    }
}

namespace Siemens.Automation.Vci.Workflow.BL.Logging
{
    public enum NotificationType
    {
        Success,
        Warning,
        Error,
        AlreadyLinked
    }

    public interface IVciLogMessage
    {
        NotificationType NotificationType { get; }
    }

    public class VciLogMessage : IVciLogMessage
    {
        public VciLogMessage(NotificationType notificationType, MultilingualText message)
        {
            NotificationType = notificationType;
            Message = message;
        }

        public NotificationType NotificationType { get; }

        public MultilingualText Message { get; }

        public override string ToString()
        {
            return NotificationType + ": " + Message;
        }
    }

    // Collects the messages of one operation; WriteLog hands the new ones to the feedback context and to a readable log.
    public class VciPersistentLogger
    {
        private readonly ILogCreator m_LogCreator;
        private readonly IFeedbackService m_FeedbackService;
        private readonly ILogListProvider m_LogListProvider;
        private readonly List<IVciLogMessage> m_Messages = new List<IVciLogMessage>();
        private IReadableLog m_Log;
        private int m_Written;

        public VciPersistentLogger(ILogCreator logCreator, IFeedbackService feedbackService, ILogListProvider logListProvider, string logName)
        {
            m_LogCreator = logCreator;
            m_FeedbackService = feedbackService;
            m_LogListProvider = logListProvider;
            LogName = logName;
        }

        public string LogName { get; }

        public IEnumerable<IVciLogMessage> Messages => m_Messages.ToList();

        public void AddMessage(IVciLogMessage message)
        {
            if (message != null)
            {
                m_Messages.Add(message);
            }
        }

        public IReadableLog GetReadableLog()
        {
            return m_Log;
        }

        public void WriteLog()
        {
            if (m_Log == null)
            {
                m_Log = m_LogCreator?.CreateLog(LogName) ?? new ReadableLog(LogName);
                m_LogListProvider?.AddLog(m_Log);
            }
            foreach (IVciLogMessage message in m_Messages.Skip(m_Written).ToList())
            {
                string text = (message as VciLogMessage)?.Message?.ToString() ?? message.ToString();
                m_Log.Lines?.Add(message.NotificationType + ": " + text);
                m_FeedbackService?.DefaultContext?.Log(LogName, message.NotificationType.ToString(), DisplayStrategy.LogInfo, new MessageCellParameters(null, new object[] { text }));
            }
            m_Written = m_Messages.Count;
        }
    }
}
