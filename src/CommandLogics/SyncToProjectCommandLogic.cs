/*
 * Finds the selected tree items whose compare status is neither Equal nor InComparing, maps them
 * to workspace entries and runs one SyncMultipleCommandData with the ExportToProject action on all
 * of them. OnUpdateCommandUi runs the same search to decide whether the command is enabled.
 * Execute wraps the work in a bulk operation, builds a persistent logger, checks the workspace
 * directory and then hands the entries, logger, callbacks and a progress object to the sync
 * command. GetDifferingItems walks the tree recursively and uses GetSupportProviderForBrowsable to
 * check each node for export support.
 */
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util.BusinessLogic;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.BusinessLogic;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.CommandBase;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;
using Siemens.Automation.Vci.Workflow.BL;
using Siemens.Automation.Vci.Workflow.BL.CommandData;
using Siemens.Automation.Vci.Workflow.BL.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    [Private]
    internal class SyncToProjectCommandLogic : VciViewModelCommandBase<SyncToProjectCommandData>
    {
        /// <summary>
        /// Service id used for the UserException raised when the workspace directory is missing and
        /// for the cancellation and end dialogs.
        /// </summary>
        private const string m_ServiceId = "Siemens.Automation.Vci.ViewModel";
        /// <summary>
        /// Resource key of the title shared by the cancellation and end dialogs.
        /// </summary>
        private const string m_MessageTitle = "TitleSyncComplete";

        /// <summary>
        /// All five services are used only in Execute; the feedback service also goes to the base
        /// class and to the logger.
        /// </summary>
        private readonly ICommandProcessor m_CommandProcessor;
        private readonly ILogCreator m_LogCreator;
        private readonly IFeedbackService m_FeedbackService;
        private readonly IProgressService m_ProgressService;
        private readonly IBulkService m_BulkService;

        public SyncToProjectCommandLogic(SyncToProjectCommandData commandData, ICommandProcessor commandProcessor, ILogCreator logCreator, 
            IFeedbackService feedbackService, IProgressService progressService, IBulkService bulkService)
            : base(commandData, feedbackService)
        {
            m_CommandProcessor = commandProcessor;
            m_LogCreator = logCreator;
            m_FeedbackService = feedbackService;
            m_ProgressService = progressService;
            m_BulkService = bulkService;
        }


        /// <summary>
        /// Matches a command to this logic only by comparing its ID with
        /// SyncToProjectCommandData.CommandId.
        /// </summary>
        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == SyncToProjectCommandData.CommandId;
        }


        /// <summary>
        /// Do the command update ui.
        /// </summary>
        /// <param name="commandUiUpdate">The command UI update.</param>
        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null) { throw new ArgumentNullException("commandUiUpdate"); }

            // The view model is cast to IVciViewModelInternal to reach the workspace, so a view
            // model of another type throws InvalidCastException. Every branch sets Enabled and
            // returns true.
            if (((IVciViewModelInternal)CommandData.VciViewModel).Workspace == null)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }

            if (CommandData.SourceBrowsables.Length <= 0)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }
            // GetAllImportableItems builds the full list before Any is checked. Each UI update
            // therefore walks the whole selected tree and loads client provider DLCs for every
            // node it visits.
            if (GetAllImportableItems(CommandData.SourceBrowsables).Any())
            {
                // Only enable
                commandUiUpdate.Enabled = true;
                return true;
            }
            else
            {
                commandUiUpdate.Enabled = false;
                return true;
            }
        }


        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns></returns>
        public override CommandResult Execute()
        {
            try
            {
                // The bulk operation starts inside the try, so the finally stops it on every exit,
                // including the early return for a missing directory and any thrown exception.
                m_BulkService.StartBulkOperation();

                var workspace = ((IVciViewModelInternal)CommandData.VciViewModel).Workspace;
                if (workspace == null)
                {
                    throw new InvalidOperationException("This command should only be called when a workspace exists.");
                }

                // The working context is found from all selected browsables and is used here only
                // to load the log list provider by its DLC id.
                var workingContext = WorkingContext.FindWorkingContextForGivenObjects(CommandData.SourceBrowsables.ToList());
                var logListProvider = (ILogListProvider)workingContext.DlcManager.Load("Siemens.Automation.CommonServices.PersistentLogging.LogListProvider");

                // The log name comes from this class's "SyncLogName" resource. Entries collect in
                // the logger and reach the log only through the WriteLog calls below.
                var logger = new VciPersistentLogger(m_LogCreator, m_FeedbackService, logListProvider,
                    MultilingualTextFactory.CreateResourceBased("SyncLogName", typeof (SyncToProjectCommandLogic)).ToString());

                // The clipboard target is cast to DefaultClipboardTargetBrowsable. A null
                // directory is treated as a programming error, while a directory that no longer
                // exists on disk is reported to the user.
                var workspaceDirectory = ((DefaultClipboardTargetBrowsable)CommandData.VciViewModel.WorkspaceViewModel.DefaultClipboardTarget).CurrentDirectory;
                if (workspaceDirectory == null)
                {
                    throw new InvalidOperationException("This command should not be called if the workspace isn't configured.");
                }

                // This return comes before anything is synced or logged and shows no dialog. The
                // caller gets the UserException with ERROR_EXCEPTION_ACCEPTED.
                if (!workspaceDirectory.Exists)
                {
                    var exception = new UserException(m_ServiceId, "WorkspaceMissing");
                    return new CommandResult(CommandReturnCodes.ERROR_EXCEPTION_ACCEPTED, null, exception);
                }

                // Items with no workspace entry for their Guid are silently dropped, and an entry
                // reached twice is taken once. syncEntries can therefore be shorter than
                // sourceItems, or empty.
                var sourceItems = GetAllImportableItems(CommandData.SourceBrowsables).ToArray();
                IList<IWorkspaceEntry> syncEntries = new List<IWorkspaceEntry>();

                foreach (var item in sourceItems)
                {
                    IWorkspaceEntry workspaceEntry;
                    // Example: selecting a folder that is Equal together with a differing block
                    // inside it yields that block twice, once per selection. Contains keeps a
                    // single entry for it.
                    if(workspace.TryGetWorkspaceEntryForObject(((ProjectBrowsable)item).Guid, out workspaceEntry)
                        && !syncEntries.Contains(workspaceEntry))
                    {
                        syncEntries.Add(workspaceEntry);
                    }
                }

                // SyncProgress gets the same entry list as the command. The using block disposes
                // it before the final log write and dialog.
                using (IVciProgress<IWorkspaceEntry> progress = new SyncProgress(syncEntries, m_ProgressService))
                {
                    // Every entry gets SyncAction.ExportToProject. The compile callback, the
                    // add-in error callback and the configured version control add-in are passed
                    // on from the command data.
                    var command = new SyncMultipleCommandData(syncEntries.Select(entry => new KeyValuePair<IWorkspaceEntry, Workflow.BL.SyncAction>(entry, Workflow.BL.SyncAction.ExportToProject)).ToArray(),
                        logger, CommandData.CompileCallback, CommandData.CustomerAddInErrorCallback, progress, CommandData.VciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn);
                    // Exceptions come back inside the result rather than being thrown, which lets
                    // the checks below tell cancellation apart from other failures.
                    var result = command.ExecuteCallerHandlesReturnedException(m_CommandProcessor);
                    // A cancellation still writes the log and returns OK; only the message differs
                    // from a normal end.
                    if (result.ReturnCode == CommandReturnCodes.ERROR_EXCEPTION_ACCEPTED
                        && result.Exception is CancelOperationException)
                    {
                        logger.WriteLog();
                        DisplayCancellationDialog(logger, typeof(SyncToProjectCommandLogic), m_ServiceId, m_MessageTitle, "SyncCancelled");
                        return new CommandResult(CommandReturnCodes.OK);
                    }

                    // Any other failure is returned with its exception, after the log is written.
                    if (result.Exception != null)
                    {
                        logger.WriteLog();
                        return result;
                    }
                }

                // Reached only when the sync returned no exception. DisplayEndDialog gets the
                // logger and the keys for the complete, failed and completed-with-warnings
                // messages.
                logger.WriteLog();
                DisplayEndDialog(logger, typeof(SyncToProjectCommandLogic), m_ServiceId, m_MessageTitle, "SyncComplete", "SyncFailed", "SyncCompleteWithWarnings");
                return new CommandResult(CommandReturnCodes.OK);
            }
            finally
            {
                m_BulkService.StopBulkOperation();
            }
        }

        /// <summary>
        /// Results for all selected roots are concatenated in selection order. Overlapping
        /// selections therefore produce duplicates, which Execute removes.
        /// </summary>
        private IEnumerable<IBrowsable> GetAllImportableItems(IEnumerable<IBrowsable> sourceObjects)
        {
            var result = new List<IBrowsable>();
            foreach (var sourceObject in sourceObjects)
            {
                var allBrowsables = GetDifferingItems(sourceObject);
                foreach (var browsable in allBrowsables)
                {
                    result.Add(browsable);
                }
            }
            return result;
        }

        /// <summary>
        /// Loads every DLC offering IVciClientProvider in the browsable's working context and
        /// returns the first non-null support provider, or null if none handles the browsable. A
        /// loaded DLC that is not an IVciClientProvider throws instead of being skipped. This runs
        /// once per visited node.
        /// </summary>
        private IVciSupportProvider GetSupportProviderForBrowsable(IBrowsable browsable)
        {
            var workingContext = WorkingContext.FindWorkingContextForGivenObjects(new IBrowsable[] { browsable });

            // load client logic provider
            var clientProviderLoadFilter = new DlcLoadFilter { InterfaceIds = new[] { typeof(IVciClientProvider).FullName } };
            var clientProviderDlcs = workingContext.DlcManager.Load(clientProviderLoadFilter);

            IVciSupportProvider supportProvider = null;

            foreach (var clientProviderDlc in clientProviderDlcs)
            {
                var clientProvider = clientProviderDlc as IVciClientProvider;
                if (clientProvider == null)
                {
                    throw new InvalidOperationException("The client logic provider dlc was not an IVciClientProvider.");
                }
                supportProvider = clientProvider.GetSupportProvider(browsable);
                if (supportProvider != null) { break; }
            }
            return supportProvider;
        }

        /// <summary>
        /// A lazy, depth-first walk. A node with export support whose sync state is neither Equal
        /// nor InComparing is yielded, and its children are not visited. Any other node is searched
        /// through its children, including one with no status, no support provider or no export
        /// support. Example: an Equal folder holding one differing block and one Equal block yields
        /// only the block.
        /// </summary>
        private IEnumerable<IBrowsable> GetDifferingItems(IBrowsable browsable)
        {

            var supportProvider = this.GetSupportProviderForBrowsable(browsable);
            if ((supportProvider != null)
                && (supportProvider.GetExportSupport() != null))
            {

                // The node is cast to ProjectBrowsable only once export support is confirmed.
                // Reading the status with `as CompareStatus?` turns a value of another type into
                // null, so such a node is treated like one without status.
                CompareStatus? compareStatus = ((ProjectBrowsable) browsable).GetStatusPropertyAdapter().PropertyValue as CompareStatus?;

                if (compareStatus.HasValue
                    && (compareStatus.Value.SyncState != SyncState.Equal)
                    && (compareStatus.Value.SyncState != SyncState.InComparing))
                {
                    yield return browsable;
                    yield break;
                }
            }

            // Each child is searched by the same rules, so every path ends at a leaf or at its
            // first differing node.
            var browsables = CommandData.GenericBrowser.GetChildren(browsable, BrowsableCollectionBehavior.None);
            foreach (IBrowsable child in browsables)
            {
                foreach (var browsableChild in GetDifferingItems(child))
                {
                    yield return browsableChild;
                }
            }
        }


        /// <summary>
        /// Gets the command description.
        /// </summary>
        /// <returns>
        /// A <see cref="MultiLanguageString"/> containing the description.
        /// </returns>
        public override MultiLanguageString GetDescription()
        {
            // The description resource is looked up against the runtime type of this instance.
            return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
