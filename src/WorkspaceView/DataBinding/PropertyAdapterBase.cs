/*
 * Base class for read-only property adapters. Subclasses supply the value through GetValue and may
 * override Subscribe and Unsubscribe to watch their source. The PropertyChanged accessors call
 * Subscribe when the first handler is added and Unsubscribe when the last is removed, so the
 * source is watched only while someone listens. Subclasses call FirePropertyChanged to notify
 * listeners. Most IPropertyAdapter members are implemented explicitly.
 */
using System;
using System.ComponentModel;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal abstract class PropertyAdapterBase : IPropertyAdapter, IServiceProvider
    {
        private readonly IBrowsable m_OwnerBrowsable;
        private readonly string m_PropertyName;
        private readonly Type m_PropertyType;

        event EventHandler<PropertyAdapterUpdateEventArgs> m_PropertyChanged;

        protected PropertyAdapterBase(IBrowsable ownerBrowsable, string propertyName, Type propertyType)
        {
            m_OwnerBrowsable = ownerBrowsable;
            m_PropertyName = propertyName;
            m_PropertyType = propertyType;
        }

        bool IPropertyAdapter.Browsable
        {
            get { return false; }
        }

        public virtual bool Enable
        {
            get { return false; }
        }

        string IPropertyAdapter.PropertyName
        {
            get { return m_PropertyName; }
        }

        object IPropertyAdapter.PropertyOwner
        {
            get { return m_OwnerBrowsable; }
        }

        Type IPropertyAdapter.PropertyType
        {
            get { return m_PropertyType; }
        }

        object IPropertyAdapter.PropertyValue
        {
            get { return GetValue(); }
            // Every write path, including SetValueWithoutCommand, throws NotSupportedException.
            set { throw new NotSupportedException(); }
        }

        public virtual bool ReadOnly => true;

        TypeConverter IPropertyAdapter.TypeConverter
        {
            // Resolved from the property type on each read; for example, typeof(bool) gives the
            // standard BooleanConverter.
            get { return TypeDescriptor.GetConverter(m_PropertyType); }
        }

        object IPropertyAdapter.TypeEditor
        {
            get { return null; }
        }

        protected abstract object GetValue();

        public event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged
        {
            add
            {
                // Adding the same handler twice subscribes to the source once but registers the
                // handler twice, so it takes two removals before Unsubscribe runs.
                if (m_PropertyChanged == null)
                    Subscribe();

                m_PropertyChanged += value;
            }
            remove
            {
                m_PropertyChanged -= value;
                if (m_PropertyChanged == null)
                    Unsubscribe();
            }
        }

        protected void FirePropertyChanged()
        {
            // Copied to a local so a handler removed between the check and the call cannot cause a
            // null invocation.
            var handler = m_PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyAdapterUpdateEventArgs());
            }
        }

        /// <summary>
        /// Forwards to the protected virtual method, so subclasses can answer service requests; the
        /// base class offers none.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        protected virtual object GetService(Type serviceType)
        {
            return null;
        }

        void IPropertyAdapter.SetValueWithoutCommand(object value)
        {
            throw new NotSupportedException();
        }

        protected virtual void Subscribe()
        {
        }

        protected virtual void Unsubscribe()
        {
        }
    }
}
