/*
 * Groups property adapters by name and merges their change events into one ObjectChanged event.
 * Adapters are keyed by PropertyName. The container hooks PropertyAdapterChanged onto every
 * adapter only when the first ObjectChanged handler is added, and unhooks it when the last is
 * removed. For adapters built on PropertyAdapterBase, this starts or stops their own watching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class PropertyContainer : IPropertyContainer
    {
        private event EventHandler m_ObjectChanged;

        private readonly Dictionary<string, IPropertyAdapter> m_PropertyAdapters;

        internal PropertyContainer(params IPropertyAdapter[] propertyAdapters)
        {
            m_PropertyAdapters = new Dictionary<string, IPropertyAdapter>();

            foreach (IPropertyAdapter propertyAdapter in propertyAdapters)
            {
                // Uses indexer assignment rather than Add, so duplicate names do not throw. For
                // example, two adapters named Workspace.Column.Name leave only the later one.
                m_PropertyAdapters[propertyAdapter.PropertyName] = propertyAdapter;
            }
        }

        IPropertyAdapter IPropertyContainer.this[string name]
        {
            get
            {
                IPropertyAdapter propertyAdapter;
                // An unknown name returns null instead of throwing KeyNotFoundException.
                if (m_PropertyAdapters.TryGetValue(name, out propertyAdapter))
                {
                    return propertyAdapter;
                }
                return null;
            }
        }

        IList<string> IPropertyContainer.Properties
        {
            // Returns a copied array of the names, so callers cannot change the dictionary through
            // it.
            get { return m_PropertyAdapters.Keys.ToArray(); }
        }

        event EventHandler IPropertyContainer.ObjectChanged
        {
            add
            {
                if (m_ObjectChanged == null)
                    Register();
                m_ObjectChanged += value;
            }
            remove
            {
                m_ObjectChanged -= value;
                if (m_ObjectChanged == null)
                    Unregister();
            }
        }

        private void PropertyAdapterChanged(object sender, PropertyAdapterUpdateEventArgs e)
        {
            // The sender passed on is the adapter that changed, not the container.
            m_ObjectChanged?.Invoke(sender, e);
        }

        private void Register()
        {
            foreach (IPropertyAdapter propertyAdapter in m_PropertyAdapters.Values)
            {
                propertyAdapter.PropertyChanged += PropertyAdapterChanged;
            }
        }

        private void Unregister()
        {
            foreach (IPropertyAdapter propertyAdapter in m_PropertyAdapters.Values)
            {
                propertyAdapter.PropertyChanged -= PropertyAdapterChanged;
            }
        }
    }
}
