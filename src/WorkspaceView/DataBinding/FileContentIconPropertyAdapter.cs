/*
 * Content icon column for a file. It reads the parsed file info from the inner adapter and returns
 * the object icon of its view description, typed as ImageResource. The value cannot be set.
 */
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class FileContentIconPropertyAdapter : DelegatingPropertyAdapterBase
    {
        public FileContentIconPropertyAdapter(IPropertyAdapter innerAdapter) : base(innerAdapter)
        {
        }

        public override string PropertyName
        {
            get
            {
                return "Workspace.Column.ContentIcon";
            }
        }

        public override Type PropertyType
        {
            get
            {
                return typeof(ImageResource);
            }
        }

        public override object PropertyValue
        {
            get
            {
                // The hard cast requires an IParsedFileInfo. Any other type throws
                // InvalidCastException, and null fails with NullReferenceException on the next
                // line.
                var parsedFile = (IParsedFileInfo)InnerAdapter.PropertyValue;
                return parsedFile.ViewDescription.ObjectIcon;
            }
            set
            {
                throw new NotSupportedException("This property adapter is read only.");
            }
        }
    }
}
