/*
 * Exposes a read-only boolean property on a browsable parent that is true when the support
 * provider supplies export support. The value is computed on each read. Most other members return
 * fixed values. The change event discards its handlers, so this adapter never notifies bindings;
 * they see a new value only when they read it again.
 */
using System;
using System.ComponentModel;

using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Client.BL;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
   internal class LinkableObjectPropertyAdapter : IPropertyAdapter
   {
      #region private members

      private readonly IBrowsable m_Parent;
      private readonly IVciSupportProvider m_SupportProvider;

      #endregion

      #region constructor

      public LinkableObjectPropertyAdapter(IBrowsable parent, IVciSupportProvider supportProvider)
      {
         m_Parent = parent;
         m_SupportProvider = supportProvider;
      }

      #endregion

      #region public member

      #region IPropertyAdapter

      public object PropertyOwner
      {
         get
         {
            return m_Parent;
         }
      }

      public Type PropertyType
      {
         get
         {
            return typeof(bool);
         }
      }

      #region IServiceProvider
      /// <summary>
      /// No services are offered, so a caller asking for a validator or any other service gets
      /// null.
      /// </summary>
      public object GetService(Type serviceType)
      {
         return null;
      }
      #endregion IServiceProvider

      public TypeConverter TypeConverter
      {
         get
         {
            // The converter is for bool, which matches PropertyType and the value the getter
            // returns.
            return TypeDescriptor.GetConverter(typeof(bool));
         }
      }

      public object TypeEditor
      {
         get
         {
            return null;
         }
      }

      public bool ReadOnly
      {
         get
         {
            return true;
         }
      }

      public bool Browsable
      {
         get
         {
            return true;
         }
      }

      public bool Enable
      {
         get
         {
            return true;
         }
      }

      public string PropertyName
      {
         get
         {
            return "LinkableObjectPropertyAdapter";
         }
      }

      public object PropertyValue
      {
         get
         {
            // The null-conditional call makes a missing support provider read as false, the same
            // as when GetExportSupport returns null.
            if (m_SupportProvider?.GetExportSupport() != null)
            {
               return true;
            }
            return false;
         }
         set
         {
            // Every assignment throws, which is consistent with ReadOnly always being true.
            throw new InvalidOperationException("This adapter is read only");
         }
      }

      public void SetValueWithoutCommand(object value)
      {
         // Direct setting is rejected as well, so this adapter has no way to change the value.
         throw new NotSupportedException("This property adater doesn't support setting without a command.");
      }

      public event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged
      {
         // Empty accessors drop every handler, so nothing is stored and no event can ever be
         // raised from here.
         add { }
         remove { }
      }

      #endregion IPropertyAdapter

      #endregion
   }
}
