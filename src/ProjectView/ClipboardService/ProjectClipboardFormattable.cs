/*
 * Clipboard formattable that wraps one browsable for the project view. It reports a type string
 * and the DLC id of the resolver that turns it back into the browsable. Its description has no XML
 * content, and service requests are forwarded to the wrapped browsable.
 */
using System;
using System.Xml;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.Basics;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.CommonServices;
using Siemens.Automation.Vci.Util.BusinessLogic;

namespace Siemens.Automation.Vci.ViewModel.UI.ProjectView.ClipboardService
{
    [Private]
    internal class ProjectClipboardFormattable : IClipboardFormattable, IServiceProvider
    {
        private const string s_ProjectClipboardType =
            "Siemens.Automation.Vci.ViewModel.UI.Browsables.ProjectClipboardBrowsable";

        private const string s_ObjectResolverDlcId =
            "Siemens.Automation.Vci.ViewModel.UI.ProjectView.ClipboardService.ProjectClipboardResolver";

        /// <summary>
        /// ProjectClipboardResolver reads this field directly to hand the browsable back on
        /// resolution.
        /// </summary>
        internal readonly IBrowsable SourceBrowsable;

        internal ProjectClipboardFormattable(IBrowsable source)
        {
            SourceBrowsable = source;
        }

        public string ObjectResolver
        {
            get { return s_ObjectResolverDlcId; }
        }

        public string Type
        {
            get { return s_ProjectClipboardType; }
        }

        public void Render(XmlWriter objectDescription)
        {
        }

        /// <summary>
        /// Every service type goes to the wrapped browsable; nothing is answered by this object
        /// itself.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return SourceBrowsable.AccessService(serviceType);
        }
    }
}
