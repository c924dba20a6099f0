// Stand-in for the host program (Siemens.Automation.Basics.DataBinding), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Siemens.Automation.Basics.DataBinding
{
    public enum ErrorState
    {
        None = 0,
        NoError = None,
        Information,
        Warning
    }

    public interface IErrorInfo
    {
        ErrorState ErrorState { get; set; }
        string ErrorDescription { get; set; }
    }

    public class ErrorInfo : IErrorInfo
    {
        public ErrorState ErrorState { get; set; }
        public string ErrorDescription { get; set; }
    }

    public enum PropertyChangedReason
    {
        PropertyValue,
        Name,
        PropertiesInstance
    }

    public class PropertyAdapterUpdateEventArgs : EventArgs
    {
        public PropertyChangedReason PropertyChangedReason { get; set; }
        public bool UpdateControlState { get; set; }
    }

    public interface IPropertyAdapter : IServiceProvider
    {
        object PropertyValue { get; set; }
        void SetValueWithoutCommand(object value);
        TypeConverter TypeConverter { get; }
        object TypeEditor { get; }
        bool ReadOnly { get; }
        bool Browsable { get; }
        bool Enable { get; }
        string PropertyName { get; }
        object PropertyOwner { get; }
        Type PropertyType { get; }
        event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged;
    }

    public interface IPropertyContainer
    {
        IPropertyAdapter this[string name] { get; }
        IList<string> Properties { get; }
        event EventHandler ObjectChanged;
    }

    public interface IPropertyValidateValue
    {
        bool ValidateValue(object inputValue, ITypeDescriptorContext typeContext, CultureInfo cultureInfo, IErrorInfo errorInfo);
    }

    /// <summary>A property that holds its value and reports changes.</summary>
    public class SimplePropertyAdapter : IPropertyAdapter
    {
        private object m_Value;

        public SimplePropertyAdapter(string propertyName, object propertyOwner, Type propertyType, object value)
        {
            PropertyName = propertyName;
            PropertyOwner = propertyOwner;
            PropertyType = propertyType ?? typeof(object);
            m_Value = value;
        }

        public event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged;

        public object PropertyValue
        {
            get => m_Value;
            set
            {
                if (Equals(m_Value, value))
                {
                    return;
                }
                m_Value = value;
                FirePropertyChanged();
            }
        }

        public void SetValueWithoutCommand(object value) => PropertyValue = value;

        public TypeConverter TypeConverter => null;
        public object TypeEditor => null;
        public bool ReadOnly { get; set; }
        public bool Browsable => true;
        public bool Enable => true;
        public string PropertyName { get; }
        public object PropertyOwner { get; }
        public Type PropertyType { get; }

        public void FirePropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyAdapterUpdateEventArgs { PropertyChangedReason = PropertyChangedReason.PropertyValue });
        }

        public object GetService(Type serviceType) => null;

        public override string ToString() => PropertyName + "=" + m_Value;
    }
}
