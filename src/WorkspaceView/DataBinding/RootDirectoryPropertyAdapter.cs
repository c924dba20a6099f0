/*
 * Wraps the adapter passed in and reports its property type as string.
 * CurrentDirectoryPropertyAdapter and WorkspaceEnabledPropertyAdapter both treat its value as a
 * path string.
 */
using System;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class RootDirectoryPropertyAdapter : DelegatingPropertyAdapterBase
    {
        public RootDirectoryPropertyAdapter(IPropertyAdapter workspaceAddOrRemovedAdapter)
            : base(workspaceAddOrRemovedAdapter)
        {
        }

        public override Type PropertyType
        {
            get
            {
                return typeof(string);
            }
        }
    }
}
