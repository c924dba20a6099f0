/*
 * Synchronizes the selected project items with the workspace. The selection is expanded to
 * distinct leaves, and SyncSelections is asked for each leaf's action. A leaf whose action is not
 * None is paired with its workspace entry, marked Import or otherwise Export. The pairs go to a
 * SyncMultipleCommandData run inside a bulk operation, with a persistent logger and a progress
 * reporter. A cancellation shows a dialog and still yields Ok; any other exception is returned
 * after the log is written. On success the imported browsables are retained, the log is written
 * and an end dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util.BusinessLogic;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.BusinessLogic;
using Siemens.Automation.Vci.ViewModel.UI.CommandBase;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    /// <summary>
    /// The base class receives the feedback service and supplies DisplayCancellationDialog and
    /// DisplayEndDialog, which Execute uses.
    /// </summary>
    class ExecuteActionsForSelectedItemsCommandLogic : VciViewModelCommandBase<ExecuteActionsForSelectedItemsCommandData>
    {
        /// <summary>
        /// Resource service ID and title key shared by the cancellation dialog and the end dialog.
        /// </summary>
        private const string m_ServiceId = "Siemens.Automation.Vci.ViewModel";
        private const string m_MessageTitle = "TitleSyncComplete";

        private readonly ICommandProcessor m_CommandProcessor;
        private readonly ILogCreator m_LogCreator;
        private readonly IFeedbackService m_FeedbackService;
        private readonly IProgressService m_ProgressService;
        private readonly ILogListProvider m_LogListProvider;
        private readonly IBulkService m_BulkService;

        public ExecuteActionsForSelectedItemsCommandLogic(ExecuteActionsForSelectedItemsCommandData commandData, ICommandProcessor commandProcessor, ILogCreator logCreator, IFeedbackService feedbackService, IProgressService progressService, ILogListProvider logListProvider, IBulkService bulkService) : base(commandData, feedbackService)
        {
            m_CommandProcessor = commandProcessor;
            m_LogCreator = logCreator;
            m_FeedbackService = feedbackService;
            m_ProgressService = progressService;
            m_LogListProvider = logListProvider;
            m_BulkService = bulkService;
        }

        /// <summary>
        /// No selection-dependent check is made: the command is always enabled.
        /// </summary>
        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException("commandUiUpdate");
            }

            commandUiUpdate.Enabled = true;
            return true;
        }

        internal static bool IsResponsible(Automation.CommonServices.ICommand command)
        {
            return command.CommandID == ExecuteActionsForSelectedItemsCommandData.CommandId;
        }

        public override CommandResult Execute()
        {
            // Folders are expanded into their leaves, so selecting a folder syncs everything
            // beneath it; a leaf also selected on its own is synced once.
            var selectedItems = CommandData.SelectedObjects.SelectMany(GetLeafBrowsables).Distinct().ToList();

            // Built in leaf order; each entry carries the workflow-layer action that matches the
            // UI selection.
            List<KeyValuePair<IWorkspaceEntry, Workflow.BL.SyncAction>> itemsToSync = new List<KeyValuePair<IWorkspaceEntry, Workflow.BL.SyncAction>>();

            var vciViewModelInternal = (IVciViewModelInternal)CommandData.VciViewModel;

            foreach (var browsable in selectedItems)
            {
                // None means the item was not marked for sync and is left out.
                var syncAction = vciViewModelInternal.SyncSelections.GetSyncAction(browsable);

                bool shouldAddToCommandData = syncAction != DataBinding.SyncAction.None;
                if (shouldAddToCommandData)
                {
                    IWorkspaceEntry workspaceEntry;
                    // Assumes every leaf with a sync action is a ProjectBrowsable.
                    if (!vciViewModelInternal.Workspace.TryGetWorkspaceEntryForObject(((ProjectBrowsable)browsable).Guid, out workspaceEntry))
                    {
                        throw new InvalidOperationException("Items with sync actions should always hvae workspace entries");
                    }

                    // Import maps to Import; every other non-None action is sent as Export.
                    bool isImport = syncAction == DataBinding.SyncAction.Import;
                    if (isImport)
                    {
                        itemsToSync.Add(new KeyValuePair<IWorkspaceEntry, Workflow.BL.SyncAction>(workspaceEntry, Workflow.BL.SyncAction.Import));
                    }
                    else
                    {
                        itemsToSync.Add(new KeyValuePair<IWorkspaceEntry, Workflow.BL.SyncAction>(workspaceEntry, Workflow.BL.SyncAction.Export));
                    }
                }
            }

            // Nothing to sync returns Ok without starting a bulk operation, logging or showing any
            // dialog.
            if (itemsToSync.Count == 0)
            {
                return new CommandResult(CommandReturnCodes.Ok);
            }

            // The finally block pairs StopBulkOperation with the start on every path out: the
            // cancellation return, the error return, success, or an exception thrown by the sync.
            try
            {
                m_BulkService.StartBulkOperation();
                // The log name comes from the SyncLogName resource of this class.
                Workflow.BL.Logging.VciPersistentLogger logger = new Workflow.BL.Logging.VciPersistentLogger(
                    m_LogCreator, m_FeedbackService, m_LogListProvider,
                    MultilingualTextFactory.CreateResourceBased("SyncLogName", typeof(ExecuteActionsForSelectedItemsCommandLogic)).ToString());

                // Progress is tracked over the workspace entries being synced. It is disposed
                // before the final log write and the end dialog.
                using (IVciProgress<IWorkspaceEntry> vciProgress = new SyncProgress(itemsToSync.Select(items => items.Key), m_ProgressService))
                {
                    CommandResult commandResult = new Workflow.BL.CommandData.SyncMultipleCommandData(itemsToSync.ToArray(), logger, CommandData.CompileCallback, CommandData.CustomerAddInErrorCallback, vciProgress, CommandData.VciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn).ExecuteCallerHandlesReturnedException(m_CommandProcessor);
                    // A cancellation arrives as a RecoverableError carrying a
                    // CancelOperationException. It is shown to the user and reported to the caller
                    // as Ok.
                    if (commandResult.ReturnCode == CommandReturnCodes.RecoverableError && commandResult.Exception is CancelOperationException)
                    {
                        logger.WriteLog();
                        DisplayCancellationDialog(logger, typeof(ExecuteActionsForSelectedItemsCommandLogic), m_ServiceId, m_MessageTitle, "SyncCancelled");
                        return new CommandResult(CommandReturnCodes.Ok);
                    }

                    // Any other failure is returned with its exception, after the log is written.
                    if (commandResult.Exception != null)
                    {
                        logger.WriteLog();
                        return commandResult;
                    }

                    // A non-null return value is treated as the browsables kept by the import,
                    // keyed by Guid. They are registered so the view model can retain them.
                    if (commandResult.ReturnValue != null)
                    {
                        Dictionary<Guid, IBrowsable> retainedBrowsables = (Dictionary<Guid, IBrowsable>)commandResult.ReturnValue;
                        vciViewModelInternal.RetainedBrowsables.AddImportItems(retainedBrowsables);
                    }
                }

                // The log is written before the end dialog, which uses the logger to pick among
                // the complete, failed and with-warnings message keys.
                logger.WriteLog();
                DisplayEndDialog(logger, typeof(ExecuteActionsForSelectedItemsCommandLogic), m_ServiceId, m_MessageTitle, "SyncComplete", "SyncFailed", "SyncCompleteWithWarnings");

                return new CommandResult(CommandReturnCodes.Ok, logger);
            }
            finally
            {
                m_BulkService.StopBulkOperation();
            }
        }

        /// <summary>
        /// Recursive depth-first expansion. A leaf is yielded and its children are still visited,
        /// while a non-leaf with no children yields nothing. For example, folder F holding files a
        /// and b yields a and b.
        /// </summary>
        private IEnumerable<IBrowsable> GetLeafBrowsables(IBrowsable browsable)
        {
            if (CommandData.GenericBrowser.IsLeaf(browsable))
            {
                yield return browsable;
            }

            // Children come from the generic browser with default collection behavior, so what
            // counts as a child is decided there.
            var children = CommandData.GenericBrowser.GetChildren(browsable, BrowsableCollectionBehavior.Default);
            foreach (IBrowsable child in children)
            {
                foreach (var leaf in GetLeafBrowsables(child))
                {
                    yield return leaf;
                }
            }
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", this.GetType());
        }
    }
}
