/*
 * Drop target for the project view that disables paste and delegates drag handling to the
 * clipboard service's default target. Before delegating, drag targets are wrapped in
 * ProjectClipboardBrowsable, so the default target sees the wrapper instead of the raw object. The
 * default target is captured once at construction from the owner browsable's working context.
 */
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.ComponentContracts;
using System.Windows.Forms;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI.ProjectView.ClipboardService
{
    [Private]
    internal class ProjectClipboardTarget : IClipboardTarget
    {
        private readonly IClipboardTarget m_DefaultClipboardTarget;

        /// <summary>
        /// The owner is used only to find its working context. The clipboard service is resolved
        /// there by DLC id, and only its default target is kept.
        /// </summary>
        internal ProjectClipboardTarget(IBrowsable owner)
        {
            List<IBrowsable> browsableList = new List<IBrowsable> { owner };
            IWorkingContext workingContext = WorkingContext.FindWorkingContextForGivenObjects(browsableList);
            IClipboardService service = workingContext.DlcResolver.Get<IClipboardService>("Siemens.Automation.CommonServices.ClipboardService.Clipboard");
            m_DefaultClipboardTarget = service.DefaultClipboardTarget;
        }

        /// <summary>
        /// Paste is always reported as disabled. A null update object is allowed and simply leaves
        /// nothing to set.
        /// </summary>
        public void DoPasteUpdateUI(ICommand command, ICommandUIUpdate updateUI)
        {
            if (updateUI != null)
            {
                updateUI.Enabled = false;
            }
        }

        /// <summary>
        /// Throws NotSupportedException, in line with the disabled paste UI.
        /// </summary>
        public CommandResult DoPasteExecute(ICommand command)
        {
            throw new System.NotSupportedException();
        }

        public void DoDragDrop(object targetObject, object alternateTargetObject, DragEventArgs dragEventArgs, IFormatterCache formatterCache,
                               PasteBehaviour pasteBehaviour, Siemens.Automation.CommonServices.ClipboardService.MouseButton mouseButton, IViewDescription viewDescription)
        {
            // A target that is not an IBrowsable becomes null through the as-cast but is still
            // wrapped. The default target therefore always receives a wrapper for the primary
            // target.
            var wrappedTarget = new ProjectClipboardBrowsable(targetObject as IBrowsable);
            IBrowsable wrappedAlternateTarget = null;
            // Unlike the primary target, a missing alternate target is passed on as null rather
            // than wrapped.
            if (alternateTargetObject != null)
            {
                wrappedAlternateTarget = new ProjectClipboardBrowsable(alternateTargetObject as IBrowsable);
            }
            m_DefaultClipboardTarget.DoDragDrop(wrappedTarget, wrappedAlternateTarget, dragEventArgs, formatterCache, pasteBehaviour, mouseButton, viewDescription);
        }

        public void DoDragOver(object targetObject, object alternateTargetObject, DragEventArgs dragEventArgs, IFormatterCache formatterCache,
                               PasteBehaviour pasteBehaviour, Siemens.Automation.CommonServices.ClipboardService.MouseButton mouseButton, IViewDescription viewDescription)
        {
            // Wraps targets the same way as DoDragDrop, so hover feedback and the final drop see
            // matching targets.
            var wrappedTarget = new ProjectClipboardBrowsable(targetObject as IBrowsable);
            IBrowsable wrappedAlternateTarget = null;
            if (alternateTargetObject != null)
            {
                wrappedAlternateTarget = new ProjectClipboardBrowsable(alternateTargetObject as IBrowsable);
            }
            m_DefaultClipboardTarget.DoDragOver(wrappedTarget, wrappedAlternateTarget, dragEventArgs, formatterCache, pasteBehaviour, mouseButton, viewDescription);
        }
    }
}
