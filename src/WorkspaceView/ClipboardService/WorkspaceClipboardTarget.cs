/*
 * Clipboard target for workspace views. It hands drag and drop to the shared clipboard service,
 * which the constructor fetches from the application working context by its identifier. Both drag
 * methods wrap the target, and the alternate target if there is one, in
 * WorkspaceClipboardBrowsable. All other arguments go unchanged to DefaultClipboardTarget. Paste
 * through a command is not offered, because DoPasteExecute returns NOT_AVAILABLE.
 */
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;
using System.Windows.Forms;
using System.Linq;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.ClipboardService
{
    [PrivateAttribute]
    internal class WorkspaceClipboardTarget : IClipboardTarget
    {
        /// <summary>
        /// Resolved once at construction and shared by both drag methods.
        /// </summary>
        readonly IClipboardService m_ClipboardService;
        internal WorkspaceClipboardTarget()
        {
            var workingContext = WorkingContext.ApplicationWorkingContextInBusinessLogic;
            m_ClipboardService = workingContext.DlcResolver.Get<IClipboardService>("Siemens.Automation.CommonServices.ClipboardService.Clipboard");
        }

        public void DoPasteUpdateUI(ICommand command, ICommandUIUpdate updateUI)
        {
            // A null update or a null command leaves the UI state untouched.
            if (updateUI != null && command != null)
            {
                // Types are compared by full name rather than by Type identity, and an empty
                // CommandObjects list makes All return true.
                var onlyWorkspaceItemTypes = command.CommandObjects.Cast<object>().All(obj =>
                  obj.GetType().FullName == typeof(SubfolderBrowsable).FullName ||
                  obj.GetType().FullName == typeof(EmptyFolderBrowsable).FullName ||
                  obj.GetType().FullName == typeof(FileBrowsable).FullName);

                if (onlyWorkspaceItemTypes)
                {
                    updateUI.Enabled = true;
                }
                updateUI.Enabled = false;
            }
        }

        public CommandResult DoPasteExecute(ICommand command)
        {
            return new CommandResult(CommandReturnCodes.NOT_AVAILABLE);
        }

        public void DoDragDrop(object targetObject, object alternateTargetObject, DragEventArgs dragEventArgs, IFormatterCache formatterCache, PasteBehaviour pasteBehaviour, MouseButton mouseButton, IViewDescription viewDescription)
        {
            // The as cast gives null for a target that is not browsable, so the wrapper can
            // receive null.
            IBrowsable newTarget = new WorkspaceClipboardBrowsable(targetObject as IBrowsable);
            IBrowsable alternateTarget = null;
            // A missing alternate target stays null instead of being wrapped, unlike the main
            // target.
            if (alternateTargetObject != null)
            {
                alternateTarget = new WorkspaceClipboardBrowsable(alternateTargetObject as IBrowsable);
            }
            m_ClipboardService.DefaultClipboardTarget.DoDragDrop(newTarget, alternateTarget, dragEventArgs, formatterCache, pasteBehaviour, mouseButton, viewDescription);
        }

        /// <summary>
        /// Mirrors DoDragDrop step for step, so any change to how targets are wrapped has to be
        /// made in both methods.
        /// </summary>
        public void DoDragOver(object targetObject, object alternateTargetObject, DragEventArgs dragEventArgs, IFormatterCache formatterCache, PasteBehaviour pasteBehaviour, MouseButton mouseButton, IViewDescription viewDescription)
        {
            IBrowsable newTarget = new WorkspaceClipboardBrowsable(targetObject as IBrowsable);
            IBrowsable alternateTarget = null;
            if (alternateTargetObject != null)
            {
                alternateTarget = new WorkspaceClipboardBrowsable(alternateTargetObject as IBrowsable);
            }
            m_ClipboardService.DefaultClipboardTarget.DoDragOver(newTarget, alternateTarget, dragEventArgs, formatterCache, pasteBehaviour, mouseButton, viewDescription);
        }
    }
}
