/*
 * Object type sorting value for a file. It reads the parsed file info from the inner adapter and
 * returns the sorting weight of its view description as an int. Setting the value throws.
 */
using System;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class FileContentObjectTypePropertyAdapter : DelegatingPropertyAdapterBase
    {
        public FileContentObjectTypePropertyAdapter(IPropertyAdapter innerAdapter) : base(innerAdapter)
        {
        }

        public override string PropertyName
        {
            get
            {
                return "Workspace.ObjectTypeSorting";
            }
        }

        public override Type PropertyType
        {
            get
            {
                return typeof(int);
            }
        }

        public override object PropertyValue
        {
            get
            {
                // The inner value must be an IParsedFileInfo; any other type throws
                // InvalidCastException.
                var parsedFile = (IParsedFileInfo)InnerAdapter.PropertyValue;
                return parsedFile.ViewDescription.ObjectSortingWeight;
            }
            set
            {
                throw new NotSupportedException("This property adapter is read only.");
            }
        }
    }
}
