using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
    /// <summary>
    /// Adapter for the workspace root folder. It stores the typed path in normalized full form and
    /// validates input before it is committed.
    /// </summary>
    internal class WorkspaceRootPathPropertyAdapter : IPropertyAdapter, IServiceProvider, IPropertyValidateValue
    {
        private event EventHandler<PropertyAdapterUpdateEventArgs> m_PropertyChanged;
        private string m_PropertyValue;
        private readonly IBrowsable m_WorkspaceBrowsable;
        private readonly IVciViewModelInternal m_VciViewModelInternal;

        public WorkspaceRootPathPropertyAdapter(IVciViewModelInternal viewModel)
        {
            m_VciViewModelInternal = viewModel;
            // Seeded from the workspace's own root path adapter. A null value there leaves the
            // stored value null until a value is first set.
            m_PropertyValue = viewModel.Workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyValue
                ?.ToString();
            m_WorkspaceBrowsable = viewModel.Workspace.AccessService<IBrowsable>();
        }

        #region IPropertyAdapter
        public event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged
        {
            add { m_PropertyChanged += value; }
            remove { m_PropertyChanged -= value; }
        }


        protected void FirePropertyChanged()
        {
            if (m_PropertyChanged != null)
            {
                m_PropertyChanged(this, new PropertyAdapterUpdateEventArgs());
            }
        }

        public object PropertyOwner { get { return m_WorkspaceBrowsable; } }
        public Type PropertyType { get { return typeof (string); } }

        /// <summary>
        /// Only IPropertyValidateValue is exposed, so the property grid can find ValidateValue
        /// through this adapter. Every other service request yields null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPropertyValidateValue))
            {
                return this;
            }

            return null;
        }

        public TypeConverter TypeConverter
        {
            get { return TypeDescriptor.GetConverter(typeof (string)); }
        }

        public object TypeEditor
        {
            get { return null; }
        }

        public bool ReadOnly { get { return m_VciViewModelInternal.CorePersistence.IsReadOnly; }}
        public bool Browsable { get { return true; } }
        public bool Enable { get { return true; } }
        public string PropertyName { get { return "WorkspaceRootPathPropertyAdapter"; } }

        public object PropertyValue
        {
            get { return m_PropertyValue; }
            // Null or empty clears the path to string.Empty. Any other value is stored as
            // SafeDirectoryInfo's FullName, so a relative or oddly separated input is kept in its
            // normalized form.
            set
            {
                string stringValue = (string)value;

                if (string.IsNullOrEmpty(stringValue))
                {
                    m_PropertyValue = string.Empty;
                    FirePropertyChanged();
                }
                else
                {
                    ISafeDirectoryInfo targetDirectoryInfo;
                    if (!SafeDirectoryInfo.TryCreate(stringValue, out targetDirectoryInfo))
                    {
                        // Callers are expected to run ValidateValue first. This throw covers a
                        // value that skipped validation or failed the safe-handle creation.
                        throw new InvalidOperationException("The workspace root path is invalid");
                    }
                    m_PropertyValue = targetDirectoryInfo.FullName;
                    FirePropertyChanged();
                }
            }
        }

        public void SetValueWithoutCommand(object value)
        {
            throw new NotSupportedException("This property adater doesn't support setting without a command.");
        }
        #endregion

        #region IPropertyValidateValue

        /// <summary>
        /// The checks run from cheapest to most specific, and the first failure decides the
        /// message. All failures report ErrorState.Warning and return false.
        /// </summary>
        bool IPropertyValidateValue.ValidateValue(object inputValue, ITypeDescriptorContext typeContext, CultureInfo cultureInfo, IErrorInfo errorInfo)
        {
            if (errorInfo == null)
            {
                throw new ArgumentNullException("errorInfo");
            }

            if (inputValue == null)
            {
                // nothing to validate; initial values can be null
                // (the property will not be initialized)
                errorInfo.ErrorDescription = null;
                errorInfo.ErrorState = ErrorState.None;
                return true;
            }

            // Only strings are accepted. Any other non-null type signals a wiring error and throws
            // instead of producing a validation message.
            string stringInputValue = inputValue as string;
            if (stringInputValue == null)
            {
                throw new ArgumentException(string.Format("Not expecting a non-null, non-string value in this validator: {0}", inputValue),
                                            "inputValue");
            }

            if (string.IsNullOrEmpty(stringInputValue))
            {
                // clearing the path.  valid
                errorInfo.ErrorDescription = null;
                errorInfo.ErrorState = ErrorState.None;
                return true;
            }

            // This function will both
            // 1) Determine whether the path has characters that would be invalid if put on the file system as a folder name.
            // 2) Determine whether it is a well-formed rooted path (drive or UNC) which exists on the file system as a directory already.
            // We separate them out so we can display a more specific error message.

            // If the string has invalid file-name characters designating it as an invalid folder name, we are not resposible enough to make a folder with this name.
            // We don't need to go any further than this
            char[] invalidCharacters = Path.GetInvalidPathChars().Union(new char[] {'/'}).ToArray();
            // '/' is added to the invalid set, so "C:/work" is rejected even though Windows would
            // accept it. Paths must use backslashes.
            if (stringInputValue.IndexOfAny(invalidCharacters) != -1)
            {
                errorInfo.ErrorDescription = GetErrorText("WorkspacePathInvalidCharsError", GetInvalidCharacterString(invalidCharacters));
                errorInfo.ErrorState = ErrorState.Warning;
                return false;
            }

            // Check to see if the string looks like a "valid enough" path  (It looks like it has at least one non separator character in the string).

            if (stringInputValue.All(p => p == Path.DirectorySeparatorChar))
            {
                errorInfo.ErrorDescription = GetErrorText("WorkspacePathIsInvalidError");
                errorInfo.ErrorState = ErrorState.Warning;
                return false;
            }

            if (!Path.IsPathRooted(stringInputValue))
            {
                errorInfo.ErrorDescription = GetErrorText("WorkspacePathNotRootedError");
                errorInfo.ErrorState = ErrorState.Warning;
                return false;
            }

            // Only the backslash form "..\\" is checked. A trailing ".." with no separator is not
            // caught here.
            if (stringInputValue.Contains(@"..\"))
            {
                errorInfo.ErrorDescription = GetErrorText("ParentDirectoryNavigatorError");
                errorInfo.ErrorState = ErrorState.Warning;
                return false;
            }

            // The folder must already exist. This validator never creates it.
            if (!Directory.Exists(stringInputValue))
            {
                errorInfo.ErrorDescription = GetErrorText("WorkspacePathDoesNotExistError");
                errorInfo.ErrorState = ErrorState.Warning;
                return false;
            }

            // We can't exist without a valid safe directory info object, so we'll use that as a gauge for whether the path length is too long.
            ISafeDirectoryInfo directoryInfo;
            // This runs after Directory.Exists, so a failure here is reported as a length problem
            // rather than as a missing folder.
            if (!SafeDirectoryInfo.TryCreate(stringInputValue, out directoryInfo))
            {
                errorInfo.ErrorDescription = GetErrorText("WorkspacePathTooLongError");
                errorInfo.ErrorState = ErrorState.Warning;
                return false;
            }

            errorInfo.ErrorDescription = null;
            errorInfo.ErrorState = ErrorState.None;
            return true;
        }

        /// <summary>
        /// Each parameter is wrapped as a string-based text, so it is shown verbatim instead of
        /// being looked up as a resource id.
        /// </summary>
        private string GetErrorText(string errorTextId, params string[] errorParams)
        {
            return
                MultilingualTextFactory.CreateResourceBasedOrFail(errorTextId,
                                                                  typeof(WorkspaceRootPathPropertyAdapter),
                                                                  errorParams.Select(s => MultilingualTextFactory.CreateStringBased(s)).ToArray())
                                       .ToString();
        }

        /// <summary>
        /// Whitespace and control characters are skipped because they would be invisible in the
        /// message. The trailing ", " is trimmed, and an empty result stays empty.
        /// </summary>
        private static string GetInvalidCharacterString(char[] charArray)
        {
            string invalidCharString = "";
            foreach (char c in charArray)
            {
                if (!char.IsWhiteSpace(c) && !char.IsControl(c))
                {
                    invalidCharString += c + ", ";
                }
            }

            // remove last ", " if there was at least one
            return invalidCharString.TrimEnd(new char[] { ',', ' '});
        }

        #endregion
    }
}
