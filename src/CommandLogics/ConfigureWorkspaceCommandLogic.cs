/*
 * Lets the user change the workspace root path. Execute wraps the view model in a
 * WorkspaceRootPathPropertyAdapter and passes it, with the version-control add-ins, to the
 * callback provider from the command data. Only when the provider confirms is the chosen value
 * copied to the workspace's root-path data-binding adapter. The command is always enabled, and
 * IsResponsible matches commands by their ID.
 */
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    internal class ConfigureWorkspaceCommandLogic : CommandLogicBase<ConfigureWorkspaceCommandData>
    {
        public ConfigureWorkspaceCommandLogic(ConfigureWorkspaceCommandData commandData) : base(commandData)
        {

        }

        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == ConfigureWorkspaceCommandData.CommandId;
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
            // The cast is what exposes Workspace; a view model that does not implement
            // IVciViewModelInternal throws InvalidCastException here.
            var vciViewModel = (IVciViewModelInternal)CommandData.VciViewModel;

            var workspace = vciViewModel.Workspace;
            if (null == workspace)
            {
                throw new InvalidOperationException("A workspace should always exist.");
            }

            var propertyAdapter = new WorkspaceRootPathPropertyAdapter(vciViewModel);

            // The provider edits the local adapter; a false return means the user cancelled, and
            // nothing reaches the workspace.
            if (!CommandData.ConfigureWorkspaceDataCallbackProvider.GetData(propertyAdapter, CommandData.VciViewModel.WorkspaceViewModel.VersionControlAddIns))
            {
                return new CommandResult(CommandReturnCodes.UserInteractionCanceled);
            }

            // Writing to the workspace's RootPathAdapter applies the new root; until this line the
            // edited value lives only in the local adapter.
            workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyValue = propertyAdapter.PropertyValue;

            // The adapter goes back in the result so the caller can read the chosen path.
            return new CommandResult(CommandReturnCodes.OK, propertyAdapter);
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
