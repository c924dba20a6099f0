// Stand-in for the host program (Siemens.Automation.Vci.Workflow.BL business logic), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.FeedbackService;
using Siemens.Automation.CommonServices.SettingsService;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.Workflow.BL.CommandData;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;
using Siemens.Automation.Vci.Workflow.BL.Logging;

namespace Siemens.Automation.Vci.Workflow.BL
{
    // Runs the business-logic commands (the Workflow.BL.CommandData types) on the stand-in project and workspace.
    public class BusinessLogicHandler : ICommandHandler
    {
        public const string CompareCommandSetting = "Vci/Compare/Command";
        private const string ServiceId = "Vci";
        private readonly IWorkingContext m_WorkingContext;
        private StandInWorkspace m_LastWorkspace;

        public BusinessLogicHandler(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext ?? WorkingContext.Current;
        }

        // The workspace whose add-ins GetVciAddInsCommandData lists (else the resolver's IWorkspace, else the last one seen).
        public StandInWorkspace Workspace { get; set; }

        public ICommandLogic CreateLogic(ICommand command)
        {
            if (command?.CommandObjects == null)
            {
                return null;
            }
            foreach (object data in command.CommandObjects)
            {
                switch (data)
                {
                    case ExportMultipleCommandData d:
                        return new Logic(() => Export(d));
                    case ImportMultipleCommandData d:
                        return new Logic(() => Import(d));
                    case SyncMultipleCommandData d:
                        return new Logic(() => Sync(d));
                    case CreateWorkspaceEntryCommandData d:
                        return new Logic(() => CreateEntry(d));
                    case DeleteWorkspaceEntryCommandData d:
                        return new Logic(() => DeleteEntries(d));
                    case GetVciAddInsCommandData _:
                        return new Logic(() => new CommandResult(CommandReturnCodes.OK, GetAddIns()));
                    case CompileCommandData d:
                        return new Logic(() => Compile(d), () => d.Browsables.Any(b => ToCore(b) is CoreObject core && !core.IsGroup && !core.IsConsistent));
                    case CompareWSFileCommandData d:
                        return new Logic(() => Compare(d), () => d.WorkspaceEntries.Any(e => e != null));
                    case RefreshSyncStatusCommandData d:
                        return new Logic(() => RefreshSyncStatus(d), () => d.WorkspaceEntry != null);
                }
            }
            return null;
        }

        private sealed class Logic : ICommandLogic
        {
            private readonly Func<CommandResult> m_Execute;
            private readonly Func<bool> m_Enabled;

            public Logic(Func<CommandResult> execute, Func<bool> enabled = null)
            {
                m_Execute = execute;
                m_Enabled = enabled;
            }

            public CommandResult Execute()
            {
                return m_Execute();
            }

            public bool UpdateCommandUi(ICommandUIUpdate update)
            {
                bool enabled = m_Enabled == null || m_Enabled();
                if (update != null)
                {
                    update.Enabled = enabled;
                }
                return enabled;
            }
        }

        // ---- helpers ----

        private static CoreObject ToCore(object browsable)
        {
            object inner = VciBrowsableWrapperBase.Unwrap(browsable);
            return inner as CoreObject ?? (inner as IServiceProvider)?.GetService(typeof(ICoreObject)) as CoreObject;
        }

        private StandInWorkspace Remember(IWorkspace workspace)
        {
            var standIn = workspace as StandInWorkspace
                ?? throw new InvalidOperationException("The stand-in business logic works on a StandInWorkspace.");
            m_LastWorkspace = standIn;
            return standIn;
        }

        private List<FingerprintRecord> GetFingerprints(CoreObject core)
        {
            var filter = new DlcLoadFilter { InterfaceIds = new[] { typeof(IVciClientProvider).FullName } };
            foreach (IVciClientProvider provider in (m_WorkingContext?.DlcManager.Load(filter) ?? new IDlc[0]).OfType<IVciClientProvider>())
            {
                var adapter = provider.GetSupportProvider(core)?.GetFingerprintSupport()?.GetFingerprintPropertyAdapter();
                if (adapter?.PropertyValue is List<VciFingerprint> fingerprints)
                {
                    return fingerprints.Select(f => new FingerprintRecord(f.Name, f.Value)).ToList();
                }
            }
            return new List<FingerprintRecord>();
        }

        private static void Log(VciPersistentLogger logger, NotificationType type, string text)
        {
            logger?.AddMessage(new VciLogMessage(type, (MultilingualText)text));
        }

        private void LogFeedback(string messageId, params object[] arguments)
        {
            m_WorkingContext?.DlcResolver.Get<IFeedbackService>()?.DefaultContext?.Log(ServiceId, messageId, DisplayStrategy.LogInfo, new MessageCellParameters(null, arguments));
        }

        // False when the object stays inconsistent (the user declined to compile it).
        private bool EnsureConsistent(CoreObject core, ICompileCallback compileCallback)
        {
            if (core.IsConsistent)
            {
                return true;
            }
            if (compileCallback != null && !compileCallback.CompileBeforeAction(core))
            {
                return false;
            }
            core.IsConsistent = true;
            return true;
        }

        // A configured add-in that is not installed is an add-in error (the empty add-in means none); the callback decides whether to go on.
        private static void CheckAddIn(StandInWorkspace workspace, VciAddIn addIn, ICustomerAddInCallback callback, VciPersistentLogger logger)
        {
            if (string.IsNullOrEmpty(addIn?.Identifier) || workspace == null || workspace.InstalledAddIns.Contains(addIn))
            {
                return;
            }
            string message = "The version control add-in '" + addIn.AddInName + "' is not installed";
            if (callback != null && !callback.ContinueAfterAddInError(addIn, message))
            {
                throw new CancelOperationException(message);
            }
            Log(logger, NotificationType.Warning, message + "; continued without it.");
        }

        private static string RelativeToRoot(StandInWorkspace workspace, string fullPath)
        {
            if (!SafeDirectoryInfo.TryCreate(workspace.RootPath, out ISafeDirectoryInfo root) || !SafeFileInfo.TryCreate(fullPath, out ISafeFileInfo file)
                || !SafeRelativeFilePath.TryCreate(file, root, out ISafeRelativeFilePath relative))
            {
                return null;
            }
            return relative.RelativePath;
        }

        // Writes the object's file and records the export history of its entry.
        private void WriteAndRecord(StandInWorkspace workspace, IWorkspaceEntry entry, CoreObject core, string fullPath)
        {
            BlockFile.Write(fullPath, core.Name, core.Content);
            workspace.RecordExport(entry, FileHandlingSupport.ComputeMd5(fullPath), GetFingerprints(core));
        }

        // ---- export / import ----

        private CommandResult Export(ExportMultipleCommandData data)
        {
            StandInWorkspace workspace = Remember(data.Workspace);
            if (string.IsNullOrEmpty(workspace.RootPath))
            {
                return new CommandResult(CommandReturnCodes.Failed, null, new UserException(ServiceId, "WorkspaceMissing"));
            }
            CheckAddIn(workspace, data.VersionControlAddIn, data.CustomerAddInCallback, data.Logger);
            var exported = new List<IBrowsable>();
            foreach (KeyValuePair<IBrowsable, ISafeDirectoryInfo> item in data.ItemsToExport)
            {
                data.Progress?.StartItem(item.Key);
                CoreObject core = ToCore(item.Key);
                if (core == null || core.IsGroup || core.IsDeleted)
                {
                    Log(data.Logger, NotificationType.Error, "Cannot export " + (core?.Path ?? item.Key?.ToString()) + ": not an exportable object.");
                }
                else if (item.Value == null)
                {
                    Log(data.Logger, NotificationType.Error, "Cannot export " + core.Path + ": no target folder.");
                }
                else if (ExportObject(workspace, core, Path.Combine(item.Value.FullName, core.Name + BlockFile.Extension), data))
                {
                    exported.Add(core);
                }
                data.Progress?.CompleteItem(item.Key);
            }
            return new CommandResult(CommandReturnCodes.OK, exported);
        }

        private bool ExportObject(StandInWorkspace workspace, CoreObject core, string fullPath, ExportMultipleCommandData data)
        {
            if (!EnsureConsistent(core, data.CompileCallback))
            {
                Log(data.Logger, NotificationType.Error, "Not exported " + core.Path + ": the object is not compiled.");
                return false;
            }
            string relative = RelativeToRoot(workspace, fullPath);
            if (relative == null)
            {
                Log(data.Logger, NotificationType.Error, "Not exported " + core.Path + ": " + fullPath + " is not inside the workspace.");
                return false;
            }
            var others = workspace.Entries.Where(e => e.ObjectGuid != core.Guid && string.Equals(Normalize(RelativePathOf(e)), Normalize(relative), StringComparison.Ordinal)
                && e.LinkedObject != null && !e.LinkedObject.IsDeleted).ToList();
            if (others.Count > 0)
            {
                string conflict = relative + " is linked to " + string.Join(", ", others.Select(e => (ToCore(e.LinkedObject)?.Path ?? e.ObjectGuid.ToString())));
                if (data.ConflictCallback != null && !data.ConflictCallback.Overwrite(conflict))
                {
                    Log(data.Logger, NotificationType.Error, "Not exported " + core.Path + ": " + conflict + ".");
                    return false;
                }
                others.ForEach(workspace.DeleteEntry);
            }
            IWorkspaceEntry entry = workspace.CreateEntry(core, core.Guid, relative);
            WriteAndRecord(workspace, entry, core, fullPath);
            Log(data.Logger, NotificationType.Success, "Exported " + core.Path + " to " + relative);
            return true;
        }

        private static string RelativePathOf(IWorkspaceEntry entry)
        {
            return entry.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.PropertyValue as string;
        }

        private static string Normalize(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').Trim('/');
        }

        private CommandResult Import(ImportMultipleCommandData data)
        {
            StandInWorkspace workspace = Remember(data.Workspace);
            CoreObject target = ToCore(data.ImportTarget);
            if (target == null || !target.IsGroup || target.IsDeleted)
            {
                return new CommandResult(CommandReturnCodes.Failed, new List<IBrowsable>(), new UserException(ServiceId, "InvalidImportTarget"));
            }
            var imported = new List<IBrowsable>();
            foreach (KeyValuePair<ISafeFileInfo, string> file in data.FilesToImport)
            {
                data.Progress?.StartItem(file.Key);
                CoreObject core = ImportFile(workspace, target, file.Key, file.Value, data);
                if (core != null && !imported.Contains(core))
                {
                    imported.Add(core);
                }
                data.Progress?.CompleteItem(file.Key);
            }
            return new CommandResult(CommandReturnCodes.OK, imported);
        }

        private CoreObject ImportFile(StandInWorkspace workspace, CoreObject target, ISafeFileInfo file, string relativeFolder, ImportMultipleCommandData data)
        {
            if (file == null || !BlockFile.TryRead(file.FullName, out string name, out string content))
            {
                Log(data.Logger, NotificationType.Error, "Not imported " + file?.FullName + ": not a block file.");
                return null;
            }
            CoreObject group = target;
            foreach (string segment in (relativeFolder ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                group = group.Children.FirstOrDefault(c => c.IsGroup && !c.IsDeleted && c.Name == segment) ?? group.AddChild(segment, true, null);
            }
            CoreObject core = group.Children.FirstOrDefault(c => !c.IsGroup && !c.IsDeleted && c.Name == name);
            if (core != null)
            {
                if (core.Content != content && data.ConflictCallback != null && !data.ConflictCallback.Overwrite(core.Path + " already exists"))
                {
                    Log(data.Logger, NotificationType.Warning, "Not imported " + file.Name + ": " + core.Path + " already exists.");
                    return null;
                }
                core.Content = content;
            }
            else
            {
                core = group.AddChild(name, false, content);
            }
            string relative = RelativeToRoot(workspace, file.FullName);
            if (relative == null)
            {
                Log(data.Logger, NotificationType.Warning, "Imported " + core.Path + " from " + file.FullName + " (outside the workspace, not linked)");
                return core;
            }
            IWorkspaceEntry entry = workspace.CreateEntry(core, core.Guid, relative);
            workspace.RecordImport(entry, FileHandlingSupport.ComputeMd5(file.FullName), GetFingerprints(core));
            Log(data.Logger, NotificationType.Success, "Imported " + core.Path + " from " + relative);
            return core;
        }

        // ---- sync ----

        private CommandResult Sync(SyncMultipleCommandData data)
        {
            StandInWorkspace firstWorkspace = data.ItemsToSync.Select(i => (i.Key as StandInWorkspaceEntry)?.Workspace).FirstOrDefault(w => w != null);
            if (firstWorkspace != null)
            {
                m_LastWorkspace = firstWorkspace;
            }
            CheckAddIn(firstWorkspace, data.VersionControlAddIn, data.CustomerAddInErrorCallback, data.Logger);
            var imported = new Dictionary<Guid, IBrowsable>();
            foreach (KeyValuePair<IWorkspaceEntry, SyncAction> item in data.ItemsToSync)
            {
                data.Progress?.StartItem(item.Key);
                var entry = item.Key as StandInWorkspaceEntry;
                if (entry == null)
                {
                    Log(data.Logger, NotificationType.Error, "Not synchronized: no workspace entry.");
                }
                else if (item.Value == SyncAction.Export || item.Value == SyncAction.ImportToWorkspace)
                {
                    SyncExport(entry, data);
                }
                else
                {
                    CoreObject core = SyncImport(entry, data);
                    if (core != null)
                    {
                        imported[core.Guid] = core;
                    }
                }
                data.Progress?.CompleteItem(item.Key);
            }
            return new CommandResult(CommandReturnCodes.OK, imported.Count > 0 ? imported : null);
        }

        private void SyncExport(StandInWorkspaceEntry entry, SyncMultipleCommandData data)
        {
            CoreObject core = ToCore(entry.LinkedObject);
            string fullPath = entry.Workspace.FullPath(entry);
            if (core == null || core.IsDeleted)
            {
                Log(data.Logger, NotificationType.Error, "Not exported " + entry.RelativePath + ": the linked object does not exist.");
            }
            else if (fullPath == null)
            {
                Log(data.Logger, NotificationType.Error, "Not exported " + core.Path + ": no workspace file.");
            }
            else if (!EnsureConsistent(core, data.CompileCallback))
            {
                Log(data.Logger, NotificationType.Error, "Not exported " + core.Path + ": the object is not compiled.");
            }
            else
            {
                WriteAndRecord(entry.Workspace, entry, core, fullPath);
                Log(data.Logger, NotificationType.Success, "Exported " + core.Path + " to " + entry.RelativePath);
            }
        }

        private CoreObject SyncImport(StandInWorkspaceEntry entry, SyncMultipleCommandData data)
        {
            string fullPath = entry.Workspace.FullPath(entry);
            if (fullPath == null || !BlockFile.TryRead(fullPath, out string name, out string content))
            {
                Log(data.Logger, NotificationType.Error, "Not imported " + entry.RelativePath + ": the file is missing or not a block file.");
                return null;
            }
            CoreObject core = ToCore(entry.LinkedObject);
            StandInWorkspaceEntry target = entry;
            if (core == null || core.IsDeleted)
            {
                CoreObject parent = core?.Parent;
                if (parent == null || parent.IsDeleted || !parent.IsGroup)
                {
                    Log(data.Logger, NotificationType.Error, "Not imported " + entry.RelativePath + ": the linked object and its group do not exist.");
                    return null;
                }
                core = parent.AddChild(name, false, content);
                entry.Workspace.DeleteEntry(entry);
                target = (StandInWorkspaceEntry)entry.Workspace.CreateEntry(core, core.Guid, entry.RelativePath);
            }
            else
            {
                core.Content = content;
            }
            entry.Workspace.RecordImport(target, FileHandlingSupport.ComputeMd5(fullPath), GetFingerprints(core));
            Log(data.Logger, NotificationType.Success, "Imported " + core.Path + " from " + entry.RelativePath);
            return core;
        }

        // ---- entries, add-ins ----

        private CommandResult CreateEntry(CreateWorkspaceEntryCommandData data)
        {
            StandInWorkspace workspace = Remember(data.Workspace);
            CoreObject core = ToCore(data.LinkedObject);
            if (core == null || data.RelativePath == null || string.IsNullOrEmpty(data.RelativePath.RelativePath))
            {
                return new CommandResult(CommandReturnCodes.Failed, null, new ArgumentException("An object and a relative path are needed to link."));
            }
            return new CommandResult(CommandReturnCodes.OK, workspace.CreateEntry(core, core.Guid, data.RelativePath.RelativePath));
        }

        private CommandResult DeleteEntries(DeleteWorkspaceEntryCommandData data)
        {
            foreach (StandInWorkspaceEntry entry in data.WorkspaceEntries.OfType<StandInWorkspaceEntry>())
            {
                entry.Workspace.DeleteEntry(entry);
            }
            return new CommandResult(CommandReturnCodes.OK);
        }

        private VciAddIn[] GetAddIns()
        {
            StandInWorkspace workspace = Workspace ?? m_WorkingContext?.DlcResolver.Get<IWorkspace>() as StandInWorkspace ?? m_LastWorkspace;
            return workspace?.InstalledAddIns.ToArray() ?? new VciAddIn[0];
        }

        // ---- compile, compare, refresh ----

        private CommandResult Compile(CompileCommandData data)
        {
            foreach (CoreObject core in data.Browsables.Select(ToCore).Where(c => c != null && !c.IsGroup && !c.IsDeleted).Distinct())
            {
                if (!core.IsConsistent)
                {
                    core.IsConsistent = true;
                    LogFeedback("Compiled", core.Path);
                }
            }
            return new CommandResult(CommandReturnCodes.OK);
        }

        private CommandResult Compare(CompareWSFileCommandData data)
        {
            var entries = data.WorkspaceEntries.OfType<StandInWorkspaceEntry>().ToList();
            if (entries.Count == 0)
            {
                return new CommandResult(CommandReturnCodes.Failed, null, new UserException(ServiceId, "NothingToCompare"));
            }
            if (entries.Count > 1 && data.BulkCompareCallback != null && !data.BulkCompareCallback.CompareAll(entries.Count))
            {
                return new CommandResult(CommandReturnCodes.Canceled);
            }
            string tool = data.CompareToolMapping?.GetCompareTool(BlockFile.Extension)
                ?? m_WorkingContext?.DlcResolver.Get<ISettingsService>()?.GetValue(CompareCommandSetting) as string;
            if (string.IsNullOrWhiteSpace(tool))
            {
                return new CommandResult(CommandReturnCodes.Failed, null, new UserException(ServiceId, "NoCompareToolConfigured"));
            }
            foreach (StandInWorkspaceEntry entry in entries)
            {
                CoreObject core = ToCore(entry.LinkedObject);
                string linkedFile = entry.Workspace.FullPath(entry);
                if (core == null || core.IsDeleted || linkedFile == null)
                {
                    return new CommandResult(CommandReturnCodes.Failed, null, new UserException(ServiceId, "NothingToCompare"));
                }
                EnsureConsistent(core, data.CompileCallback);
                string tempFile = Path.Combine(Path.GetTempPath(), "vci-compare-" + Guid.NewGuid().ToString("N"), core.Name + BlockFile.Extension);
                BlockFile.Write(tempFile, core.Name, core.Content);
                if (RunCompareTool(tool, tempFile, linkedFile))
                {
                    Directory.Delete(Path.GetDirectoryName(tempFile), true);
                }
            }
            return new CommandResult(CommandReturnCodes.OK);
        }

        // The setting holds a program, optionally followed by arguments; the two files are appended.
        // True when the program has exited (its temporary file may then be removed).
        private static bool RunCompareTool(string tool, string projectFile, string workspaceFile)
        {
            string program = tool.Trim();
            string arguments = string.Empty;
            if (!File.Exists(program))
            {
                int space = program.IndexOf(' ');
                if (space > 0)
                {
                    arguments = program.Substring(space + 1) + " ";
                    program = program.Substring(0, space);
                }
            }
            arguments += "\"" + projectFile + "\" \"" + workspaceFile + "\"";
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                return process == null || process.WaitForExit(60000);
            }
        }

        private CommandResult RefreshSyncStatus(RefreshSyncStatusCommandData data)
        {
            var entry = data.WorkspaceEntry as StandInWorkspaceEntry;
            if (entry == null)
            {
                return new CommandResult(CommandReturnCodes.Failed, null, new ArgumentException("No workspace entry to refresh."));
            }
            entry.Workspace.RaiseEntryChanged(entry);
            return new CommandResult(CommandReturnCodes.Success);
        }
    }
}
