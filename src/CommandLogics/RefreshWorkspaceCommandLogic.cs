/*
 * Refreshes the workspace view after making sure the current folder is still reachable. With no
 * current path set, it returns OK and does nothing. Otherwise it walks from the current directory
 * up toward the workspace root and stops at the first existing folder whose access control can be
 * read. If that folder differs from the current one, it moves the path adapter there, then calls
 * RefreshWorkspaceView. NavigateWorkspaceCommandLogic runs this command after a navigation fails.
 */
using System;
using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    internal class RefreshWorkspaceCommandLogic : CommandLogicBase<RefreshWorkspaceCommandData>
    {
        public RefreshWorkspaceCommandLogic(RefreshWorkspaceCommandData commandData) : base(commandData)
        {

        }

        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == RefreshWorkspaceCommandData.CommandId;
        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (null == commandUiUpdate)
            {
                throw new ArgumentNullException("commandUiUpdate");
            }

            commandUiUpdate.Enabled = true;
            return true;
        }

        public override CommandResult Execute()
        {
            IPropertyAdapter currentPathAdapter = CommandData.VciViewModel.WorkspaceViewModel.GetWorkspacePathPropertyAdapter();
            // An empty path means no workspace is configured, so there is nothing to refresh.
            if (string.IsNullOrEmpty(currentPathAdapter.PropertyValue as string))
            {
                return new CommandResult(CommandReturnCodes.OK);
            }

            var workspace = ((IVciViewModelInternal)CommandData.VciViewModel).Workspace;
            if (null == workspace)
            {
                throw new InvalidOperationException("A workspace should always exist if the workspace path adapter was not null.");
            }

            // The root path is where the upward walk stops.
            string workspacePath = workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyValue as string;
            var currentDirectory = currentPathAdapter.PropertyValue as string;
            // This whitespace test is stricter than the empty test above: a path of only spaces
            // passes that one and throws here.
            if (string.IsNullOrWhiteSpace(currentDirectory))
            {
                throw new InvalidOperationException("Current directory should never be null when workspace is configured");
            }

            ISafeDirectoryInfo directoryInfo;
            SafeDirectoryInfo.TryCreate(currentDirectory, out directoryInfo);
            // Check I have permission to the folder, if not, try parent nodes until I can find one again.
            while (workspacePath != directoryInfo.FullName)
            {
                // Worked example: the current folder is C:\ws\a\b, the root is C:\ws, and b was
                // deleted. b does not exist, so the walk moves to a; a exists and its access
                // control can be read, so the loop breaks there. Reaching the root ends the loop
                // without testing the root itself.
                try
                {
                    if (directoryInfo.Exists)
                    {
                        // Throws UnauthorizedAccessException when access is denied, which moves
                        // the walk one level up.
                        Directory.GetAccessControl(directoryInfo.FullName);
                        break;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    directoryInfo = directoryInfo.Parent;
                    continue;
                }
                // A directory that does not exist also moves the walk one level up.
                directoryInfo = directoryInfo.Parent;
            }

            // This is a plain string comparison of FullName with the stored path, so any
            // difference in spelling also counts as a change.
            if (directoryInfo.FullName != currentDirectory)
            {
                // Like navigation, the adapter receives a directory object rather than a string.
                currentPathAdapter.PropertyValue = directoryInfo;
            }

            ((WorkspaceViewModel)CommandData.VciViewModel.WorkspaceViewModel).RefreshWorkspaceView();
            // Returns OK both when the folder moved and when it stayed the same.
            return new CommandResult(CommandReturnCodes.OK);
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
