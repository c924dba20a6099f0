/*
 * Routes the command to the navigation goto command for the item wrapped in the selected project
 * browsable. The UI update and Execute both take the source browsable's inner browsable and build
 * a new GotoNavigationCommandData with the same three flags. As a result, the enabled state and
 * the execution always refer to the same target. The command processor passed in at construction
 * evaluates or runs that inner command.
 */
using System;
using System.Linq.Expressions;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.FrameApplication.Navigation.Base.CommandHandling;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    [Private]
    class GoToItemInPnvCommandLogic : CommandLogicBase<GoToItemInPnvCommandData>
    {
        private readonly ICommandProcessor m_CommandProcessor;
        public GoToItemInPnvCommandLogic(GoToItemInPnvCommandData commandData,
            ICommandProcessor commandProcessor) : base(commandData)
        {
            m_CommandProcessor = commandProcessor;
        }

        /// <summary>
        /// Only the command ID decides responsibility; the command's data is not inspected here.
        /// </summary>
        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == GoToItemInPnvCommandData.CommandId;
        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException(nameof(commandUiUpdate));
            }

            // The cast throws InvalidCastException if the source is not a ProjectBrowsable. The
            // enabled state is whatever the inner goto command reports for the same processor.
            var projectBrowsable = (ProjectBrowsable)CommandData.SourceBrowsable;
            var gotoCommandData = new GotoNavigationCommandData(projectBrowsable.InnerBrowsable, true, false, false);
            return gotoCommandData.UpdateUI(m_CommandProcessor, commandUiUpdate);
        }

        public override CommandResult Execute()
        {
            var projectBrowsable = (ProjectBrowsable)CommandData.SourceBrowsable;
            var gotoCommandData = new GotoNavigationCommandData(projectBrowsable.InnerBrowsable, true, false, false);
            return gotoCommandData.Execute(m_CommandProcessor);
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
