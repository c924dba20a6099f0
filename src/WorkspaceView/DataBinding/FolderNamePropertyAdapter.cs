/*
 * Name column for a folder. It reads the directory info from the inner adapter and returns its
 * name as a string. Setting the value throws.
 */
using System;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class FolderNamePropertyAdapter : DelegatingPropertyAdapterBase
    {
        public FolderNamePropertyAdapter(IPropertyAdapter innerAdapter)
            : base(innerAdapter)
        {
        }

        public override string PropertyName
        {
            get
            {
                return "Workspace.Column.Name";
            }
        }

        public override Type PropertyType
        {
            get
            {
                return typeof(string);
            }
        }

        public override object PropertyValue
        {
            get
            {
                // The inner value must be an ISafeDirectoryInfo, as DirectoryInfoPropertyAdapter
                // supplies; any other type throws InvalidCastException.
                var safeDirectoryInfo = (ISafeDirectoryInfo)InnerAdapter.PropertyValue;
                return safeDirectoryInfo.Name;
            }

            set
            {
                throw new NotSupportedException("This property adapter is read-only and cannot be set.");
            }
        }
    }
}
