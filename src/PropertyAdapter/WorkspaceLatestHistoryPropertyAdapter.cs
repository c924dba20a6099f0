/*
 * Exposes a read-only property giving whichever of the parent object's workspace entry histories,
 * export or import, has the higher counter. As long as PropertyChanged has listeners, it stays
 * hooked to the workspace's entry added/deleted event and to the entry's WorkspaceEntryChanged
 * event. Each of those events raises PropertyChanged, and the value is recomputed on every read.
 */
using System;

using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
   internal class WorkspaceLatestHistoryPropertyAdapter : IPropertyAdapter
   {

      #region private member

      private readonly IBrowsable m_ParentBrowsable;
      private readonly IVciViewModelInternal m_ViewModel;

      #endregion private member

      #region constructor

      public WorkspaceLatestHistoryPropertyAdapter(IBrowsable parentBrowsable, IVciViewModelInternal viewModel)
      {
         m_ParentBrowsable = parentBrowsable;
         m_ViewModel = viewModel;
      }

      #endregion constructor

      #region IServiceProvider

      public object GetService(Type serviceType)
      {
         return null;
      }

      #endregion IServiceProvider

      #region IPropertyAdapter

      public object PropertyValue
      {
         get
         {
            // There is no history without a workspace or an entry, so the getter returns null,
            // which the nullable PropertyType allows.
            if (m_ViewModel.Workspace == null)
            {
               return null;
            }

            var objectGuid = m_ParentBrowsable.AccessService<ICoreObject>().Guid;
            IWorkspaceEntry workspaceEntry;

            if (!m_ViewModel.Workspace.TryGetWorkspaceEntryForObject(objectGuid, out workspaceEntry))
            {
               return null;
            }
            var exportHistory = workspaceEntry.GetExportHistory();
            var importHistory = workspaceEntry.GetImportHistory();

            // Equal counters pick the import history. For example, export 5 and import 3 gives
            // export, while 4 and 4 gives import.
            return exportHistory.Counter > importHistory.Counter ? exportHistory : importHistory;
         }
         set
         {
            // Every assignment throws, which is consistent with ReadOnly always being true.
            throw new NotSupportedException();
         }
      }

      public void SetValueWithoutCommand(object value)
      {
         throw new NotSupportedException("This property adater doesn't support setting without a command.");
      }

      public System.ComponentModel.TypeConverter TypeConverter
      {
         // No converter is supplied, so consumers get no conversion for History values.
         get { return null; }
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
            return "WorkspaceLatestHistory";
         }
      }

      public object PropertyOwner
      {
         get
         {
            return m_ParentBrowsable;
         }
      }

      public Type PropertyType
      {
         get
         {
            return typeof(History?);
         }
      }

      #region Events

      private event EventHandler<PropertyAdapterUpdateEventArgs> m_PropertyChanged;

      event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
      {
         add
         {
            // Subscribe runs only when the first handler is added, since the check comes before
            // the add.
            if (m_PropertyChanged == null)
            {
               Subscribe();
            }
            m_PropertyChanged += value;
         }
         remove
         {
            // The handler is removed before the null check, so Unsubscribe runs only when the last
            // handler leaves.
            m_PropertyChanged -= value;
            if (m_PropertyChanged == null)
            {
               Unsubscribe();
            }
         }
      }

      private void Subscribe()
      {
         if (m_ViewModel.Workspace != null)
         {
            m_ViewModel.Workspace.WorkspaceEntryAddedOrDeleted += WorkspaceEntryAddedOrDeleted;

            IWorkspaceEntry workspaceEntry;
            // When no entry exists yet, only the added/deleted event is hooked.
            // WorkspaceEntryAddedOrDeleted later attaches to the entry once it appears.
            if (m_ViewModel.Workspace.TryGetWorkspaceEntryForObject(m_ParentBrowsable.AccessService<ICoreObject>().Guid, out workspaceEntry))
            {
               workspaceEntry.WorkspaceEntryChanged += WorkspaceEntryChanged;
            }
         }
      }

      private void Unsubscribe()
      {
         if (m_ViewModel.Workspace != null)
         {
            m_ViewModel.Workspace.WorkspaceEntryAddedOrDeleted -= WorkspaceEntryAddedOrDeleted;

            IWorkspaceEntry workspaceEntry;
            if (m_ViewModel.Workspace.TryGetWorkspaceEntryForObject(m_ParentBrowsable.AccessService<ICoreObject>().Guid, out workspaceEntry))
            {
               workspaceEntry.WorkspaceEntryChanged -= WorkspaceEntryChanged;
            }
         }
      }

      private void WorkspaceEntryAddedOrDeleted(object sender, EventArgs e)
      {
         IWorkspaceEntry workspaceEntry;
         if (m_ViewModel.Workspace != null && m_ViewModel.Workspace.TryGetWorkspaceEntryForObject(m_ParentBrowsable.AccessService<ICoreObject>().Guid, out workspaceEntry))
         {
            // Removing before adding keeps a single attachment when the entry was already hooked,
            // since removing an absent handler does nothing.
            workspaceEntry.WorkspaceEntryChanged -= WorkspaceEntryChanged;

            workspaceEntry.WorkspaceEntryChanged += WorkspaceEntryChanged;
         }
         // This fires even when no entry is found, so a deleted entry makes bindings re-read the
         // value and get null.
         FirePropertyChanged();
      }

      private void WorkspaceEntryChanged(object sender, EventArgs e)
      {
         FirePropertyChanged();
      }

      /// <summary>
      /// Each raise passes new, empty event args with this adapter as the sender; it does nothing
      /// without subscribers.
      /// </summary>
      protected void FirePropertyChanged()
      {
         if (m_PropertyChanged != null)
         {
            m_PropertyChanged(this, new PropertyAdapterUpdateEventArgs());
         }
      }

      #endregion Events

      #endregion IPropertyAdapter

   }
}
