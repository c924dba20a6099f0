/*
 * Finds the selected tree items whose compare status is anything but Equal, maps them to workspace
 * entries and runs one SyncMultipleCommandData applying ImportToWorkspace to each.
 * OnUpdateCommandUi repeats the search to decide whether the command is enabled. Execute runs
 * inside a bulk operation, creates a persistent logger, verifies the workspace directory and
 * passes entries, logger, callbacks and progress to the sync command. GetDifferingItems recurses
 * through the tree, with GetSupportProviderForBrowsable deciding for each node whether it has
 * export support. The log is written on every path that reaches the sync command.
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
    internal class SyncToWorkspaceCommandLogic : VciViewModelCommandBase<SyncToWorkspaceCommandData>
    {
        /// <summary>
        /// These services are only used in Execute; the feedback service is also handed to the base
        /// class and to the logger.
        /// </summary>
        private readonly ICommandProcessor m_CommandProcessor;
        private readonly ILogCreator m_LogCreator;
        private readonly IFeedbackService m_FeedbackService;
        private readonly IProgressService m_ProgressService;
        private readonly IBulkService m_BulkService;
        /// <summary>
        /// Resource key of the title for both the cancellation and the end dialog.
        /// </summary>
        private const string m_MessageTitle = "TitleSyncComplete";
        /// <summary>
        /// Service id for the UserException about a missing workspace directory and for both
        /// dialogs.
        /// </summary>
        private const string m_ServiceId = "Siemens.Automation.Vci.ViewModel";


        public SyncToWorkspaceCommandLogic(SyncToWorkspaceCommandData commandData, ICommandProcessor commandProcessor, ILogCreator logCreator, 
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
        /// SyncToWorkspaceCommandData.CommandId.
        /// </summary>
        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == SyncToWorkspaceCommandData.CommandId;
        }


        /// <summary>
        /// Do the command update ui.
        /// </summary>
        /// <param name="commandUiUpdate">The command UI update.</param>
        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null) { throw new ArgumentNullException("commandUiUpdate"); }

            // The cast to IVciViewModelInternal throws InvalidCastException for a view model of
            // another type. Each branch sets Enabled and returns true.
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
            // The item list is built in full before Any is called. Every UI update therefore
            // traverses the selected trees and loads provider DLCs per node.
            if (GetAllExportableItems(CommandData.SourceBrowsables).Any())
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
                // Starting inside the try lets the finally stop the bulk operation on every exit,
                // including exceptions and the missing-directory return.
                m_BulkService.StartBulkOperation();
                
                var workspace = ((IVciViewModelInternal)CommandData.VciViewModel).Workspace;
                if (workspace == null)
                {
                    throw new InvalidOperationException("This command should only be called when a workspace exists.");
                }

                // The context comes from the whole selection and serves only to load the log list
                // provider.
                var workingContext = WorkingContext.FindWorkingContextForGivenObjects(CommandData.SourceBrowsables.ToList());
                var logListProvider = (ILogListProvider)workingContext.DlcManager.Load("Siemens.Automation.CommonServices.PersistentLogging.LogListProvider");

                // The log is named from this class's "SyncLogName" resource. Nothing is persisted
                // until WriteLog is called.
                var logger = new VciPersistentLogger(m_LogCreator, m_FeedbackService, logListProvider, 
                    MultilingualTextFactory.CreateResourceBased("SyncLogName", typeof(SyncToWorkspaceCommandLogic)).ToString());

                // The cast to DefaultClipboardTargetBrowsable assumes that type of clipboard
                // target. A null directory throws, while a directory missing on disk is reported
                // to the user.
                var workspaceDirectory = ((DefaultClipboardTargetBrowsable)CommandData.VciViewModel.WorkspaceViewModel.DefaultClipboardTarget).CurrentDirectory;
                if (workspaceDirectory == null)
                {
                    throw new InvalidOperationException("This command should not be called if the workspace isn't configured.");
                }

                // Returned before any sync or logging, without a dialog, with
                // ERROR_EXCEPTION_ACCEPTED and the UserException.
                if (!workspaceDirectory.Exists)
                {
                    var exception = new UserException(m_ServiceId, "WorkspaceMissing");
                    return new CommandResult(CommandReturnCodes.ERROR_EXCEPTION_ACCEPTED, null, exception);
                }

                // Only items that already have a workspace entry are synced, each entry once. The
                // others are skipped without a log entry, and an empty list still runs the command
                // and shows the end dialog.
                var sourceItems = GetAllExportableItems(CommandData.SourceBrowsables).ToArray();
                IList<IWorkspaceEntry> syncEntries = new List<IWorkspaceEntry>();

                foreach (var item in sourceItems)
                {
                    IWorkspaceEntry workspaceEntry;
                    // The cast to ProjectBrowsable holds because GetDifferingItems yields only
                    // nodes it has already read as ProjectBrowsable. Example: selecting an Equal
                    // folder and a differing block inside it gives the block twice, and Contains
                    // keeps one entry.
                    if (workspace.TryGetWorkspaceEntryForObject(((ProjectBrowsable)item).Guid, out workspaceEntry)
                        && !syncEntries.Contains(workspaceEntry))
                    {
                        syncEntries.Add(workspaceEntry);
                    }
                }

                // The progress tracks the same entry list and is disposed when the using block
                // ends, before the final log write.
                using (IVciProgress<IWorkspaceEntry> progress = new SyncProgress(syncEntries, m_ProgressService))
                {
                    // Every entry is paired with SyncAction.ImportToWorkspace. The callbacks and
                    // the configured version control add-in come from the command data.
                    var command = new SyncMultipleCommandData(syncEntries.Select(entry => new KeyValuePair<IWorkspaceEntry, Workflow.BL.SyncAction>(entry, Workflow.BL.SyncAction.ImportToWorkspace)).ToArray(),
                        logger, CommandData.CompileCallback, CommandData.CustomerAddInErrorCallback, progress, CommandData.VciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn);
                    // Failures are returned in the result instead of thrown, so cancellation can
                    // be told apart from other errors below.
                    var result = command.ExecuteCallerHandlesReturnedException(m_CommandProcessor);
                    // Cancellation returns OK after logging and shows the cancelled message.
                    if (result.ReturnCode == CommandReturnCodes.ERROR_EXCEPTION_ACCEPTED
                        && result.Exception is CancelOperationException)
                    {
                        logger.WriteLog();
                        DisplayCancellationDialog(logger, typeof (SyncToWorkspaceCommandLogic), m_ServiceId, m_MessageTitle, "SyncCancelled");
                        return new CommandResult(CommandReturnCodes.OK);
                    }

                    // Any other failure is returned with its exception, after the log is written.
                    if (result.Exception != null)
                    {
                        logger.WriteLog();
                        return result;
                    }
                }

                // Only reached without an exception from the sync. The end dialog is chosen from
                // the logger with the complete, failed and completed-with-warnings keys.
                logger.WriteLog();
                DisplayEndDialog(logger, typeof(SyncToWorkspaceCommandLogic), m_ServiceId, m_MessageTitle, "SyncComplete", "SyncFailed", "SyncCompleteWithWarnings");
                return new CommandResult(CommandReturnCodes.OK);
            }
            finally
            {
                m_BulkService.StopBulkOperation();
            }
        }

        /// <summary>
        /// Concatenates the differing items of each selected root in selection order. Overlapping
        /// selections repeat items, and Execute removes the repeats.
        /// </summary>
        private IEnumerable<IBrowsable> GetAllExportableItems(IEnumerable<IBrowsable> sourceObjects)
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
        /// Loads all DLCs implementing IVciClientProvider for the browsable's working context and
        /// returns the first non-null support provider, or null. A DLC of another type throws. This
        /// runs for every node visited by GetDifferingItems.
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
        /// A lazy, depth-first search. A node with export support and a status other than Equal is
        /// yielded without visiting its children, so nodes in InComparing are yielded too. Any
        /// other node is skipped and its children are searched. Example: an Equal folder holding an
        /// InComparing block yields that block.
        /// </summary>
        private IEnumerable<IBrowsable> GetDifferingItems(IBrowsable browsable)
        {

            var supportProvider = this.GetSupportProviderForBrowsable(browsable);
            if ((supportProvider != null)
                && (supportProvider.GetExportSupport() != null))
            {

                // The ProjectBrowsable cast happens only after export support is found. A status
                // value of another type becomes null through `as CompareStatus?`, and the node is
                // then searched like one without status.
                CompareStatus? compareStatus  = ((ProjectBrowsable) browsable).GetStatusPropertyAdapter().PropertyValue as CompareStatus?;

                if (compareStatus.HasValue && (compareStatus.Value.SyncState != SyncState.Equal))
                {
                    yield return browsable;
                    yield break;
                }
            }

            // Children are searched with the same rules, so recursion stops at leaves or at the
            // first differing node on each path.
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
            // The resource is resolved against the runtime type of this instance.
            return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
