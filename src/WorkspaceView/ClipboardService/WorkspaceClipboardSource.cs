/*
 * Adapts one browsable as a clipboard and drag source. Copy, cut and drag each write the same item
 * into the cache's independent formatter with the Original role. That item is the
 * IClipboardFormattable service obtained from the browsable. CanCut is false, yet ProvideCutData
 * still fills the data.
 */
using System.Windows.Forms;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.ClipboardService
{
    /// <summary>
    /// Represents a clipboard source for an <see cref="T:Siemens.Automation.Basics.Browsing.IBrowsable" />.
    /// </summary>
    [Private]
    internal class WorkspaceClipboardSource : IClipboardSource
    {
        private readonly IBrowsable m_SourceObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.ClipboardService.WorkspaceClipboardSource" /> class.
        /// </summary>
        /// <param name="source">The browsable from which the clipboard data is obtained.</param>
        internal WorkspaceClipboardSource(IBrowsable source)
        {
            m_SourceObject = source;
        }
  
        public bool CanCut => false;

        public bool CanCopy => true;

        /// <summary>
        /// byRef is ignored here and in ProvideCutData.
        /// </summary>
        public void ProvideCopyData(IFormatterCache formatterCache, bool byRef)
        {
            ProvideClipboardData(formatterCache);
        }

        public void ProvideCutData(IFormatterCache formatterCache, bool byRef)
        {
            ProvideClipboardData(formatterCache);
        }
        DragDropEffects IClipboardSource.DoBeginDrag(IFormatterCache formatterCache)
        {
            ProvideClipboardData(formatterCache);
            // Drag offers both copy and move even though cutting is disabled.
            return DragDropEffects.Copy | DragDropEffects.Move;
        }
        private void ProvideClipboardData(IFormatterCache formatterCache)
        {
            // The direct cast throws InvalidCastException if the cache returns a formatter that is
            // not an IIndependentFormatter.
            var writableFormatter = (IIndependentFormatter)formatterCache.GetWritableFormatter(typeof(IIndependentFormatter));
            writableFormatter.Add(ClipboardFormattableFromObject(m_SourceObject), ClipboardObjectRoles.Original, null);
        }

        private static IClipboardFormattable ClipboardFormattableFromObject(IBrowsable browsable)
        {
            // The formattable is looked up as a service on the browsable itself.
            return ServiceProviderHelper.AccessService<IClipboardFormattable>(browsable);
        }
    }
}
