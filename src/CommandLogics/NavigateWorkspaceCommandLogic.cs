/*
 * Moves the workspace view into a subfolder or up to the parent directory by writing the target
 * directory into the workspace path property adapter. Execute acts only when the adapter holds a
 * value and the browsable is a SubfolderBrowsable or a ParentDirectoryBrowsable; for any other
 * browsable it returns OK and changes nothing. Before writing, it checks that the target exists
 * and reads its access control to test permission. A missing folder runs a
 * RefreshWorkspaceCommandData through the injected command processor and returns an error naming
 * the path. The branches differ on access failures: for a subfolder they only report a permissions
 * error, while for the parent they also refresh and report the does-not-exist message.
 */
using System;
using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    internal class NavigateWorkspaceCommandLogic : CommandLogicBase<NavigateWorkspaceCommandData>
    {
        /// <summary>
        /// Used only to run refresh commands on the failure paths.
        /// </summary>
        private readonly ICommandProcessor m_CommandProcessor;

        public NavigateWorkspaceCommandLogic(NavigateWorkspaceCommandData commandData, ICommandProcessor commandProcessor): base(commandData)
        {
            m_CommandProcessor = commandProcessor;
        }

        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == NavigateWorkspaceCommandData.CommandId;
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
            var propertyAdapter = CommandData.VciViewModel.WorkspaceViewModel.GetWorkspacePathPropertyAdapter();
            // A null value means no workspace path is set; nothing is navigated and the result is
            // OK.
            if (null != propertyAdapter.PropertyValue)
            {
                var subfolderNavigationBrowsable = CommandData.BrowsableToNavigateWith as SubfolderBrowsable;
                if (null != subfolderNavigationBrowsable)
                {
                    try
                    {
                        // The Exists test handles the usual missing case; the
                        // DirectoryNotFoundException catch covers a folder that disappears between
                        // this test and GetAccessControl.
                        if (!Directory.Exists(subfolderNavigationBrowsable.Directory.FullName))
                        {
                            // Try and refresh the workspace document.
                            new RefreshWorkspaceCommandData(CommandData.VciViewModel).ExecuteCallerHandlesReturnedException(m_CommandProcessor);
                            
                            // The value returned by the refresh is not examined; the error result
                            // carries the missing path as message text.
                            return new CommandResult(CommandReturnCodes.Error,null,
                                new UserException("Siemens.Automation.Vci.ViewModel", "CannotNavigateDirectoryDoesNotExist",
                                    MultilingualTextFactory.CreateStringBased(subfolderNavigationBrowsable.Directory.FullName)));
                        }

                        // Will throw an exception if the user does not have permissions for the folder.
                        subfolderNavigationBrowsable.Directory.GetAccessControl();
                        // Assigning the directory object to the adapter is the navigation itself.
                        // Execution then falls through to the parent check, which only runs if the
                        // same object is also a ParentDirectoryBrowsable, and otherwise returns
                        // OK.
                        propertyAdapter.PropertyValue = subfolderNavigationBrowsable.Directory;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // Try and refresh the workspace document.
                        new RefreshWorkspaceCommandData(CommandData.VciViewModel).ExecuteCallerHandlesReturnedException(m_CommandProcessor);

                        // Same refresh and message as the Exists branch, so both ways of detecting
                        // a missing folder report alike.
                        return new CommandResult(CommandReturnCodes.Error, null,
                                new UserException("Siemens.Automation.Vci.ViewModel", "CannotNavigateDirectoryDoesNotExist",
                                    MultilingualTextFactory.CreateStringBased(subfolderNavigationBrowsable.Directory.FullName)));
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // A permission failure on a subfolder does not refresh and uses its own
                        // message key, CannotNavigateInvalidPermissions.
                        return new CommandResult(CommandReturnCodes.Error, null,
                            new UserException("Siemens.Automation.Vci.ViewModel", "CannotNavigateInvalidPermissions",
                            MultilingualTextFactory.CreateStringBased(subfolderNavigationBrowsable.Directory.FullName)));
                    }
                }

                // Handles navigation up one level, with the same Exists, GetAccessControl and
                // assignment steps as the subfolder case.
                var parentNavigationBrowsable = CommandData.BrowsableToNavigateWith as ParentDirectoryBrowsable;
                if (null != parentNavigationBrowsable)
                {
                    try
                    {
                        if (!parentNavigationBrowsable.ParentDirectory.Exists)
                        {
                            // Try and refresh the workspace document.
                            new RefreshWorkspaceCommandData(CommandData.VciViewModel).ExecuteCallerHandlesReturnedException(m_CommandProcessor);

                            return new CommandResult(CommandReturnCodes.Error, null,
                                new UserException("Siemens.Automation.Vci.ViewModel", "CannotNavigateDirectoryDoesNotExist",
                                    MultilingualTextFactory.CreateStringBased(parentNavigationBrowsable.ParentDirectory.FullName)));
                        }

                        // Will throw an exception if the user does not have permissions for the folder.
                        parentNavigationBrowsable.ParentDirectory.GetAccessControl();
                        // On success the adapter now points at the parent directory, and the
                        // method returns OK at the end.
                        propertyAdapter.PropertyValue = parentNavigationBrowsable.ParentDirectory;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // Try and refresh the workspace document.
                        new RefreshWorkspaceCommandData(CommandData.VciViewModel).ExecuteCallerHandlesReturnedException(m_CommandProcessor);

                        // The refresh runs before the error result is built.
                        return new CommandResult(CommandReturnCodes.Error, null,
                            new UserException("Siemens.Automation.Vci.ViewModel", "CannotNavigateDirectoryDoesNotExist",
                                MultilingualTextFactory.CreateStringBased(parentNavigationBrowsable.ParentDirectory.FullName)));
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Try and refresh the workspace document (might try to navigate to a "fixed" node).
                        new RefreshWorkspaceCommandData(CommandData.VciViewModel).ExecuteCallerHandlesReturnedException(m_CommandProcessor);

                        // Unlike the subfolder branch, a permission failure here refreshes and
                        // reports CannotNavigateDirectoryDoesNotExist instead of the permissions
                        // message.
                        return new CommandResult(CommandReturnCodes.Error, null,
                            new UserException("Siemens.Automation.Vci.ViewModel", "CannotNavigateDirectoryDoesNotExist",
                                MultilingualTextFactory.CreateStringBased(parentNavigationBrowsable.ParentDirectory.FullName)));
                    }
                }
            }
            // Reached after a successful navigation, with a null path value, or with a browsable
            // of another type.
            return new CommandResult( CommandReturnCodes.OK);
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
