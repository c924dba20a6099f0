using System;
using System.ComponentModel;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
    /// <summary>
    /// Provides information about a single property of a Workspace.
    /// </summary>
    internal class WorkspacePropertyAdapter : IPropertyAdapter
    {
        /// <summary>
        /// This read-only adapter exposes the view model's current workspace as an IBrowsable for
        /// display.
        /// </summary>
        private readonly IBrowsable m_Parent;
        private readonly IVciViewModel m_VciViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspacePropertyAdapter"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="vciViewModel">The VciViewModel.</param>
        public WorkspacePropertyAdapter(IBrowsable parent, IVciViewModel vciViewModel)
        {
            m_Parent = parent;
            m_VciViewModel = vciViewModel;
        }

        /// <summary>
        /// Gets the property owner (["ON-EDITOR bindings only"])
        /// </summary>
        /// <value>The property owner.</value>
        public object PropertyOwner
        {
            get { return m_Parent; }
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        public Type PropertyType
        {
			get { return typeof(IBrowsable); }
        }

        /// <summary>
        /// Gets the requested service from the underlying object.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        public object GetService(Type serviceType)
        {
            // The adapter offers no services, so editors never obtain validation or other services
            // from it.
            return null;
        }

		#region Converter & Editors
		/// <summary>
        /// Gets the type converter.
        /// </summary>
        /// <value>The type converter.</value>
        public TypeConverter TypeConverter
        {
            get { return TypeDescriptor.GetConverter(typeof(IBrowsable)); }
        }

        /// <summary>
        /// Gets the type editor.
        /// </summary>
        /// <value>The type editor.</value>
        public object TypeEditor
        {
            get { return null; }
        }
        #endregion

        #region State
        /// <summary>
        /// Gets a value indicating whether the <see cref="IPropertyAdapter"/> is read only.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        public bool ReadOnly
        {
			get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="IPropertyAdapter"/> is browsable.
        /// </summary>
        /// <value><c>true</c> if browsable; otherwise, <c>false</c>.</value>
        public bool Browsable
        {
			get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IPropertyAdapter"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enable
        {
			get { return true; }
        }
        #endregion

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName
        {
            get { return "Workspace"; }
        }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        /// <value>The value of the property.</value>
        /// <exception cref="InvalidOperationException">This property cannot be set</exception>
        public object PropertyValue
        {
            // The workspace is read on each access, so the value follows whichever workspace the
            // view model holds at that moment.
            get { return ServiceProviderHelper.AccessService<IBrowsable>(((VciViewModel) m_VciViewModel).Workspace); }
            // Set throws InvalidOperationException, matching ReadOnly being true; callers must
            // check ReadOnly before writing.
            set { throw new InvalidOperationException("This adapter is read only"); }
        }

        /// <summary>
        /// Sets the property value of the property adapter without firing the changed event.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetValueWithoutCommand(object value)
        {
            throw new NotSupportedException("This property adapter doesn't support setting without a command.");
        }

        /// <summary>
        /// Add or removes event handler that is fired if the property changed.
        /// </summary>
        public event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged
        {
            // Handlers are dropped, so this property never reports changes and editors must
            // re-read it to see a new workspace.
            add { }
            remove { }
        }

    }
}
