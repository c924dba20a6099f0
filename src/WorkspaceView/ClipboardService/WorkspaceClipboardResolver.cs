/*
 * Turns a workspace clipboard object back into its browsable. Only the overload that receives the
 * formattable itself yields a result; the XML overload always returns null.
 */
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.Vci.Util.BusinessLogic;
using System.Xml;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.ClipboardService
{
    [PrivateAttribute]
    internal class WorkspaceClipboardResolver : BusinessLogicDlcBase, IObjectResolver
    {
        public object ResolveObject(IWorkingContext workingContext, XmlReader objectDescription, IClipboardTypeDescriptor clipboardType)
        {   // the object shouldn't be transported to other machines; Thus, it can't be implemented using a XmlReader.
            return null;
        }

        public object ResolveObject(IWorkingContext workingContext, IClipboardFormattable sourceObject, IClipboardTypeDescriptor clipboardType)
        {
            // The hard cast requires a WorkspaceClipboardFormattable; any other type throws
            // InvalidCastException.
            return ((WorkspaceClipboardFormattable)sourceObject).SourceBrowsable;
        }
    }
}
