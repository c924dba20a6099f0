/*
 * Wraps a browsable as a clipboard object that reports a fixed resolver identifier and a fixed
 * type identifier. Render writes nothing, so the object carries its source only inside the running
 * process. WorkspaceClipboardResolver casts it back to read SourceBrowsable, and service requests
 * are answered by ServiceProviderHelper.AccessService on the wrapped browsable.
 */
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.CommonServices.ClipboardService;
using System.Xml;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.ClipboardService
{
    [PrivateAttribute]
    internal class WorkspaceClipboardFormattable : IClipboardFormattable, IServiceProvider
    {
        private const String s_WorkspaceClipboardType = "Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing.WorkspaceClipboardBrowsable";
        private const String s_ObjectResolverDlcId = "Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.ClipboardService.WorkspaceClipboardResolver";

        /// <summary>
        /// Set once in the constructor and read back by the resolver after a paste or drop.
        /// </summary>
        internal readonly IBrowsable SourceBrowsable;

        internal WorkspaceClipboardFormattable(IBrowsable source)
        {
            SourceBrowsable = source;
        }
        public string ObjectResolver
        {
            get
            {
                return s_ObjectResolverDlcId;
            }
        }

        public string Type
        {
            get
            {
                return s_WorkspaceClipboardType;
            }
        }

        /// <summary>
        /// No XML is written, so the resolver's XmlReader overload has nothing to read and returns
        /// null.
        /// </summary>
        public void Render(XmlWriter objectDescription)
        {
        }

        public object GetService(Type serviceType)
        {
            return ServiceProviderHelper.AccessService(SourceBrowsable, serviceType);
        }
    }
}
