/*
 * Enables the sync-status refresh command only when the browsable it was invoked on maps to a
 * workspace entry. On execution it hands that entry and the command's compile callback to a
 * business-logic command of the same simple name, run through the injected command processor.
 * GetWorkspaceEntry does the lookup by taking the source browsable's core object GUID and asking
 * the view model's workspace for a matching entry. Both the UI update and Execute call it, so the
 * lookup is repeated on each call. The business-logic result is then turned back into a
 * CommandResult, and on failure it carries the return code and exception.
 */
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.Workflow.BL.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    /// <summary>
    /// Command logic for <see cref="RefreshSyncStatusCommandData" />
    /// </summary>
    internal class RefreshSyncStatusCommandLogic : CommandLogicBase<RefreshSyncStatusCommandData>
    {

        #region Construction & Destruction ###############################################################

        /// <summary>
        /// Constructor
        /// </summary>
        public RefreshSyncStatusCommandLogic(RefreshSyncStatusCommandData commandData, ICommandProcessor commandProcessor) : base(commandData)
        {
            // Kept for Execute, which passes the business-logic command to this processor instead
            // of running it directly.
            m_CommandProcessor = commandProcessor ;
        }

        #endregion

        #region Internal methods #########################################################################

        internal static bool IsResponsible(ICommand command)
        {
            // Responsibility is decided by command ID alone, so the command's data plays no part
            // in the check.
            return command.CommandID == RefreshSyncStatusCommandData.CommandId ;
        }

        #endregion

        #region Private fields ###########################################################################

        private readonly ICommandProcessor m_CommandProcessor ;

        #endregion

        #region Private methods ##########################################################################

        #region Overrides ################################################################################

        /// <summary>
        /// Updates the command UI
        /// </summary>
        /// <param name="commandUiUpdate">The ui update.</param>
        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            // A null update object is a caller error and fails at once rather than leaving the UI
            // state untouched.
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException(nameof(commandUiUpdate));
            }

            // The command is enabled exactly when the source object resolves to a workspace entry,
            // and the return value mirrors that flag.
            var enabled = GetWorkspaceEntry() != null ;
            commandUiUpdate.Enabled = enabled ;
            return enabled ;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override CommandResult Execute()
        {
            // The fully qualified name is needed because the business-logic command data type has
            // the same simple name as the command data this logic is bound to. The result's return
            // code and exception are read on the next line rather than surfacing as a throw here.
            var result = new Siemens.Automation.Vci.Workflow.BL.CommandData.RefreshSyncStatusCommandData(GetWorkspaceEntry(), CommandData.CompileCallback).ExecuteCallerHandlesReturnedException(m_CommandProcessor) ;
            // On success a fresh result holding only the Success code is returned; any other code
            // is copied together with the exception from the business-logic result.
            return result.ReturnCode == CommandReturnCodes.Success ? new CommandResult(CommandReturnCodes.Success) : new CommandResult { ReturnCode = result.ReturnCode, Exception = result.Exception } ;
        }

        /// <summary>
        /// Retrieves the description of the command.
        /// </summary>
        public override MultiLanguageString GetDescription()
        {
            // The description is a resource string looked up under the "CommandDescription" key,
            // tied to the runtime type of this logic.
            return new MultiLanguageString("CommandDescription", GetType());
        }

        #endregion

        private IWorkspaceEntry? GetWorkspaceEntry()
        {
            var workspace = ((IVciViewModelInternal)CommandData.VciViewModel).Workspace;
            // Both casts are hard casts: a source browsable that is not a ProjectBrowsable, or a
            // view model without IVciViewModelInternal, throws InvalidCastException rather than
            // yielding null.
            if (!workspace.TryGetWorkspaceEntryForObject(((ProjectBrowsable)CommandData.SourceBrowsable).AccessService<ICoreObject>().Guid, out var workspaceEntry))
            {
                // No workspace entry for the object's GUID means the command has nothing to act
                // on, which disables it in the UI.
                return null;
            }

            return workspaceEntry;
        }

        #endregion
    }

}
