/*
 * Sorts the string value of an inner adapter into a FileType. A blank or missing value gives null,
 * one literal message gives DoesNotExist, and any other text gives ExistsInWorkspace. The adapter
 * is read-only, and setting the value throws.
 */
using System;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
	class WorkspaceFileTypePropertyAdapter : DelegatingPropertyAdapterBase
    {
        public WorkspaceFileTypePropertyAdapter(IPropertyAdapter innerAdapter) : base(innerAdapter)
        {
        }

        public override Type PropertyType
        {
            get { return typeof(FileType); }
        }

        public override string PropertyName
        {
            get { return "FileType"; }
        }

        public override bool ReadOnly
        {
            get { return true; }
        }

        public override object PropertyValue {
            get 
            {
                // A value that is not a string, such as a multilingual text object, becomes null
                // here and so yields null.
                var propertyValue = InnerAdapter.PropertyValue as string;
                if (string.IsNullOrWhiteSpace(propertyValue))
                {
                    return null;
                }

                // This is an exact, case-sensitive match; any other non-blank text counts as
                // existing.
                if (propertyValue == "file does not exist")
                    return FileType.DoesNotExist;

                return FileType.ExistsInWorkspace;
            }

            set
            {
	            throw new NotSupportedException("File type property adapter is readonly");
            }
        }
    }

    /// <summary>
    /// There is no member with value 1.
    /// </summary>
    public enum FileType
    {
        ExistsInWorkspace = 0,
        DoesNotExist = 2
    }
}
