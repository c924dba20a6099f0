/*
 * Runs a compare of selected project items against their workspace files. Each selected browsable
 * is mapped to its workspace entry, and the entries go to a business-logic compare command
 * together with the compare tool mapping and the compile and bulk-compare callbacks. That command
 * is run through the command processor. OnUpdateCommandUi disables the command while any selected
 * ProjectBrowsable has no workspace entry. Execute depends on that check, because
 * GetWorkspaceEntryFromBrowsable throws when no entry is found.
 */
using System;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    [Private]
    class CompareWSFileCommandLogic : CommandLogicBase<CompareWSFileCommandData>
    {
        /// <summary>
        /// Processor that runs the workflow-layer compare command built in Execute.
        /// </summary>
        private readonly ICommandProcessor m_CommandProcessor;

        public CompareWSFileCommandLogic(CompareWSFileCommandData commandData, ICommandProcessor commandProcessor)
            : base(commandData)
        {
            m_CommandProcessor = commandProcessor;
        }

        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == CompareWSFileCommandData.CommandId;
        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException("commandUiUpdate");
            }

            // Only ProjectBrowsable items are looked up, so items of any other kind never count as
            // unconverted. An empty selection yields false and leaves the command enabled.
            bool unconvertedObjectsInSelection = CommandData.SourceBrowsables.Any(item =>
            {
                IWorkspaceEntry workspaceEntry;
                if (item is ProjectBrowsable
                    && !((IVciViewModelInternal)CommandData.VciViewModel).Workspace.TryGetWorkspaceEntryForObject(((ProjectBrowsable)item).Guid, out workspaceEntry))
                {
                    return true;
                }
                return false;
            });

            if (unconvertedObjectsInSelection)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }

            commandUiUpdate.Enabled = true;
            return true;
        }

        public override CommandResult Execute()
        {
            // Select is deferred, so the workspace lookups, and any InvalidOperationException they
            // throw, happen only when the receiving command enumerates the sequence.
            CommandResult commandResult = new Workflow.BL.CommandData.CompareWSFileCommandData(CommandData.SourceBrowsables.Select(GetWorkspaceEntryFromBrowsable),
                                                                                               CommandData.CompareToolMapping,
                                                                                               CommandData.CompileCallback,
                                                                                               CommandData.BulkCompareCallback).ExecuteCallerHandlesReturnedException(m_CommandProcessor);
            // A failing result is rebuilt from only its return code and exception, so any return
            // value it carried is dropped.
            if (commandResult.ReturnCode != CommandReturnCodes.Ok)
            {
                return new CommandResult { ReturnCode = commandResult.ReturnCode, Exception = commandResult.Exception };
            }

            // On success a fresh Ok result is returned, again without the compare command's return
            // value.
            return new CommandResult(CommandReturnCodes.Ok);
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", this.GetType());
        }

        /// <summary>
        /// Assumes the item is a ProjectBrowsable with a workspace entry, which OnUpdateCommandUi
        /// checks before the command can be run.
        /// </summary>
        private IWorkspaceEntry GetWorkspaceEntryFromBrowsable(IBrowsable browsable)
        {
            IWorkspaceEntry workspaceEntry;
            if (!((IVciViewModelInternal)CommandData.VciViewModel).Workspace.TryGetWorkspaceEntryForObject(((ProjectBrowsable)browsable).Guid, out workspaceEntry))
            {
                throw new InvalidOperationException("Compare-relevant items should always have workspace entries");
            }

            return workspaceEntry;
        }
    }
}
