/*
 * Lets the user pick the version-control add-in configured on the workspace view model. It keeps a
 * list of known add-ins, plus an empty default entry, sorted by name. Reading returns the list
 * entry whose identifier matches the configured add-in, and the same list feeds the drop-down
 * through AddinTypeConverter. Writing stores the selection straight on the view model, and no
 * change events are raised.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
    class VciAddInPropertyAdapter : IPropertyAdapter
    {
        /// <summary>
        /// Not readonly because the getter may grow this list.
        /// </summary>
        private VciAddIn[] m_AddIns;
        private readonly IVciViewModel m_VciViewModel;

        internal VciAddInPropertyAdapter(VciAddIn[] vciAddins, IVciViewModel vciViewModel)
        {
            // Add Default Option
            var vciAddInItemList = vciAddins.ToList();
            // An add-in with empty name and identifier is added as the default option before
            // sorting.
            vciAddInItemList.Add(new VciAddIn("", ""));
            m_AddIns = vciAddInItemList.OrderBy(ai => ai.AddInName).ToArray();
            m_VciViewModel = vciViewModel;
        }

        /// <summary>
        /// Both accessors discard the handler, so subscribers are never notified.
        /// </summary>
        event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
        {
            add { }
            remove { }
        }

        public object GetService(Type serviceType)
        {
            return null;
        }

        #region PropertyValue
        /// <summary>
        /// Direct access to the property value
        /// </summary>
        public object PropertyValue
        {
            get
            {
                // If the configured identifier is not in the list, a copy of the configured add-in
                // is added and the list re-sorted, so the lookup below finds it.
                // ConfiguredVersionControlAddIn must be non-null here.
                if (m_AddIns.All(ai => ai.Identifier != m_VciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn.Identifier))
                {
                    var addInItems = m_AddIns.ToList();
                    addInItems.Add(new VciAddIn(m_VciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn.AddInName, m_VciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn.Identifier));
                    m_AddIns = addInItems.OrderBy(ai => ai.AddInName).ToArray();
                }

                // Returns the list's own entry, not the configured instance.
                return m_AddIns.FirstOrDefault(addin => addin.Identifier == m_VciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn.Identifier);
            }
            set {
                // The cast throws for a value that is not a VciAddIn.
                m_VciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn = (VciAddIn)value;
            }
        }

        /// <summary>
        /// Sets the property value of the property adapter without firing the changed event.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetValueWithoutCommand(object value)
        {
            throw new NotSupportedException("This property adapter doesn't support setting without a command.");
        }
        #endregion

        public TypeConverter TypeConverter
        {
            // A new converter is built on each access from the current list, so it includes any
            // add-in appended by the getter before this call.
            get { return new AddinTypeConverter(m_AddIns); }
        }

        public object TypeEditor
        {
            get { return null; }
        }

        public bool ReadOnly
        {
            get { return true; }
        }

        public bool Browsable
        {
            get { return true; }
        }

        public bool Enable
        {
            get { return true; }
        }

        public string PropertyName
        {
            get { return "VciAddIns"; }
        }

        public object PropertyOwner
        {
            get { return null; }
        }

        public Type PropertyType
        {
            get {return typeof (VciAddIn[]); }
        }
    }
}
