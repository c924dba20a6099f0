/*
 * Holds a FilterMode value in memory for a filter combo box and raises PropertyChanged every time
 * it is set. It also validates that value. The validation is reached through GetService, which
 * hands out the adapter itself as IPropertyValidateValue. Validation gives the value an
 * informational state while browsables are retained and the filter is not showing all objects.
 */
using System;
using System.ComponentModel;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding.DataBinding.TypeConverter;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
	class FilterComboboxPropertyAdapter : IPropertyAdapter, IPropertyValidateValue
    {
        #region Variables
        private object m_PropertyValue;
		private readonly FilterTypeConverter m_TypeConverter;
        private readonly IVciViewModelInternal m_VciViewModelInternal;
        #endregion

        #region Constructor
        /// <summary>
        /// Uses a new FilterTypeConverter; the other constructor lets a caller supply its own.
        /// </summary>
        public FilterComboboxPropertyAdapter(FilterMode filterMode, IVciViewModelInternal vciViewModelInternal) : this(filterMode, vciViewModelInternal, new FilterTypeConverter())
		{
		}

		public FilterComboboxPropertyAdapter(FilterMode filterMode, IVciViewModelInternal vciViewModelInternal, FilterTypeConverter filterTypeConverter)
        {
            // Setting through the property fires PropertyChanged, but no handler can be attached
            // yet during construction.
            PropertyValue = filterMode;
            m_TypeConverter = filterTypeConverter;
            m_VciViewModelInternal = vciViewModelInternal;
        }
        #endregion

        #region Variables
        /// <summary>
        /// Never assigned, so it is always null.
        /// </summary>
        public object PropertyOwner { get; }
        #endregion

        #region Properties
        public Type PropertyType
        {
            get { return typeof(FilterMode); }
        }

        #region PropertyChanged
        /// <summary>
        /// Private backing event for the explicit interface event below.
        /// </summary>
        private event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged;
        event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }
        #endregion

        #region Enable
        public bool Enable { get { return true; } }
        #endregion

        #region PropertyName
        public string PropertyName { get { return "FilterMode"; } }
        #endregion

        #region TypeEditor
        /// <summary>
        /// Settable from outside and null until someone sets it.
        /// </summary>
        public object TypeEditor { get; set; }
        #endregion

        #region ReadOnly
        public bool ReadOnly { get { return false; } }
        #endregion

        #region Browsable
        public bool Browsable { get { return true; } }
        #endregion

        #region PropertyValue
        public object PropertyValue
        {
            get { return m_PropertyValue; }
            set
            {
                // There is no equality check, so assigning the same mode again still raises
                // PropertyChanged.
                m_PropertyValue = value;
                var propertyAdapterUpdateEventArgs = new PropertyAdapterUpdateEventArgs
                {
                    PropertyChangedReason = PropertyChangedReason.PropertyValue,
                };
                FirePropertyChanged(propertyAdapterUpdateEventArgs);
            }
        }
        #endregion

        #region SetPropertyValueWithoutFiringEvent
        public void SetValueWithoutCommand(object value)
        {
            // Always throws.
            throw new NotSupportedException();
        }
        #endregion

        #region TypeConverter
        public TypeConverter TypeConverter
        {
            get { return m_TypeConverter; }
        }
        #endregion
        #endregion

        #region GetService
        public object GetService(Type serviceType)
        {
            // Only IPropertyValidateValue is served; every other request gets null.
            return serviceType == typeof(IPropertyValidateValue) ? this : null;
        }
        #endregion

        #region ValidateValue
        bool IPropertyValidateValue.ValidateValue(object inputValue, ITypeDescriptorContext typeContext, System.Globalization.CultureInfo cultureInfo, Basics.DataBinding.IErrorInfo errorInfo)
		{
			if (errorInfo != null)
			{
			    // The check uses the current PropertyValue, not inputValue. For example, a count
			    // of 0 gives NoError, a count of 3 with ShowAllObjects gives NoError, and a count
			    // of 3 with another mode gives Information. The FilterMode cast runs only when the
			    // count is non-zero.
			    errorInfo.ErrorState = (m_VciViewModelInternal.RetainedBrowsables.Count == 0) || ((FilterMode) PropertyValue == FilterMode.ShowAllObjects) ? ErrorState.NoError : ErrorState.Information;
			}
			// Always returns true, so no input is ever rejected; only the error state is set.
			return true;
		}
        #endregion

        #region FireEvents

        protected void OnPropertyChanged(PropertyAdapterUpdateEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Public entry point so that code outside the class can raise the event with its own
        /// arguments.
        /// </summary>
        public void FirePropertyChanged(PropertyAdapterUpdateEventArgs e)
        {
            OnPropertyChanged(e);
        }

        #endregion
    }
}
