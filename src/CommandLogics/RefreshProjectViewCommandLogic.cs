/*
 * Refreshes the project view based on the browsables retained in the view model. The command is
 * enabled only while the retained set is non-empty. Execute first resets the flags held by the
 * retained browsables and then asks the project view's browsable collection to refresh. Because of
 * that order, the refresh sees the reset state.
 */
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    class RefreshProjectViewCommandLogic : CommandLogicBase<RefreshProjectViewCommandData>
    {
        public RefreshProjectViewCommandLogic(RefreshProjectViewCommandData commandData) : base(commandData)
        {

        }

        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == RefreshProjectViewCommandData.CommandId;
        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException(nameof(commandUiUpdate));
            }

            // An empty retained set leaves nothing to reset, so the command is disabled.
            if (((IVciViewModelInternal)CommandData.VciViewModel).RetainedBrowsables.Count > 0)
            {
                commandUiUpdate.Enabled = true;
                return true;
            }

            commandUiUpdate.Enabled = false;
            return true;
        }

        public override CommandResult Execute()
        {
            ((IVciViewModelInternal)CommandData.VciViewModel).RetainedBrowsables.ResetAllFlags();


            // The as-cast yields null for any other collection type; the null-conditional call
            // then skips the refresh, and Execute still returns Ok.
            var browsablesWrapper = ((IProjectViewModelInternal)CommandData.VciViewModel.ProjectViewModel).GetBrowsables() as ProjectBrowsableCollectionWrapper;
            browsablesWrapper?.Refresh();


            return new CommandResult(CommandReturnCodes.Ok);
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
