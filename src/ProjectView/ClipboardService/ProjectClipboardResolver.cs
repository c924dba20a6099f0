/*
 * Resolver DLC that turns project clipboard data back into a browsable. Only the in-memory
 * overload yields a result: the XML overload returns null. The other overload casts the source to
 * ProjectClipboardFormattable, so any other formattable type throws InvalidCastException.
 */
using System.Xml;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Util.BusinessLogic;

namespace Siemens.Automation.Vci.ViewModel.UI.ProjectView.ClipboardService
{
    [Private]
    internal class ProjectClipboardResolver : BusinessLogicDlcBase, IObjectResolver
    {
        public object ResolveObject(IWorkingContext workingContext, XmlReader objectDescription, IClipboardTypeDescriptor clipboardType)
        {
            return null;
        }

        public object ResolveObject(IWorkingContext workingContext, IClipboardFormattable sourceObject, IClipboardTypeDescriptor clipboardType)
        {
            return ((ProjectClipboardFormattable)sourceObject).SourceBrowsable;
        }
    }
}
