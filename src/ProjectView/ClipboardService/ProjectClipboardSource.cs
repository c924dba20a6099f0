/*
 * Clipboard source for a project view browsable that supports dragging only. Cut and copy report
 * as unavailable, and their data methods throw NotSupportedException. Starting a drag asks the
 * browsable for its IClipboardFormattable service and adds that service to the independent
 * formatter in the Source role.
 */
using System;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.ProjectView.ClipboardService
{
    [Private]
    internal class ProjectClipboardSource : IClipboardSource
    {
        private readonly IBrowsable m_SourceObject;

        internal ProjectClipboardSource(IBrowsable source)
        {
            m_SourceObject = source;
        }

        public bool CanCut
        {
            get
            {
                return false;
            }
        }

        public bool CanCopy
        {
            get
            {
                return false;
            }
        }

        public void ProvideCopyData(IFormatterCache formatterCache, bool byRef)
        {
            throw new NotSupportedException();
        }

        public void ProvideCutData(IFormatterCache formatterCache, bool byRef)
        {
            throw new NotSupportedException();
        }

        DragDropEffects IClipboardSource.DoBeginDrag(IFormatterCache formatterCache)
        {
            ProvideClipboardData(formatterCache);

            // Both copy and move are offered as allowed effects; the drop target chooses among
            // them.
            return DragDropEffects.Copy | DragDropEffects.Move;
        }

        /// <summary>
        /// The cache's writable formatter must be castable to IIndependentFormatter, otherwise the
        /// cast throws.
        /// </summary>
        private void ProvideClipboardData(IFormatterCache formatterCache)
        {
            ((IIndependentFormatter)formatterCache.GetWritableFormatter(typeof(IIndependentFormatter))).Add(ClipboardFormattableFromObject(m_SourceObject), ClipboardObjectRoles.Source, null);
        }

        private static IClipboardFormattable ClipboardFormattableFromObject(IBrowsable browsable)
        {
            return browsable.AccessService<IClipboardFormattable>();
        }
    }
}
