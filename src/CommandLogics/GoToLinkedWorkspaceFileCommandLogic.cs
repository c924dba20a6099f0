/*
 * Navigates the workspace view to the folder that holds the file a project item is linked to. The
 * UI update enables the command only when the project browsable carries a workspace file path that
 * exists on disk. Execute repeats the null check, wraps the file's directory in a
 * SubfolderBrowsable and runs a NavigateWorkspaceCommandData through the stored command processor.
 * On success it returns the file itself as the result payload, so the caller gets the exact file
 * rather than only the folder.
 */
using System;
using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using System.Linq.Expressions;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    [Private]
    class GoToLinkedWorkspaceFileCommandLogic : CommandLogicBase<GoToLinkedWorkspaceFileCommandData>
    {
        private readonly ICommandProcessor m_CommandProcessor;
        public GoToLinkedWorkspaceFileCommandLogic(GoToLinkedWorkspaceFileCommandData commandData, ICommandProcessor commandProcessor) : base(commandData)
        {
            m_CommandProcessor = commandProcessor;
        }

        internal static bool IsResponsible(ICommand command) 
        {
            return command.CommandID ==
                   GoToLinkedWorkspaceFileCommandData.CommandId;
        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException(nameof(commandUiUpdate));
            }

            // The cast assumes the source browsable is a ProjectBrowsable. Any other type
            // throws InvalidCastException during the UI update.
            var file = ((ProjectBrowsable)CommandData.SourceBrowsable).WorkspaceFilePath;
            // An unlinked item has no path, so the command stays disabled; returning true still
            // reports that the UI state was set.
            if (file == null)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }

            // Existence is checked on every UI update, so a linked file that has since been
            // deleted disables the command.
            if (File.Exists(file.FullName))
            {
                commandUiUpdate.Enabled = true;
            }
            else
            {
                commandUiUpdate.Enabled = false;
            }

            return true;
        }

        public override CommandResult Execute()
        {
            var file = ((ProjectBrowsable)CommandData.SourceBrowsable).WorkspaceFilePath;
            // Running the command on an unlinked item is treated as a usage error rather than a
            // silent no-op.
            if (file == null)
            {
                throw new InvalidOperationException("This command should not be called for unlinked items.");
            }

            // Navigation targets the file's directory, not the file, and the result code of that
            // navigation decides what this method returns.
            var gotoResult = new NavigateWorkspaceCommandData(new SubfolderBrowsable(file.Directory, CommandData.VciViewModel), CommandData.VciViewModel).
                ExecuteCallerHandlesReturnedException(m_CommandProcessor);

            // Any non-Ok result from the navigation is passed back unchanged instead of the file.
            if (gotoResult.ReturnCode == CommandReturnCodes.Ok)
            {
                return new CommandResult(CommandReturnCodes.Ok, file);
            }

            return gotoResult;
        }



        public override MultiLanguageString GetDescription()
        {
	        return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
