/*
 * Exposes a read-only property giving the file info for the parent project's workspace entry. It
 * is built from the workspace root path and the entry's relative path, and it is recomputed on
 * every read. Workspace events are hooked only while PropertyChanged has listeners: the first
 * handler added hooks the root path adapter, the entry added/deleted event and the entry's
 * relative path adapter, and removing the last handler unhooks them. Each hooked event ends in
 * FirePropertyChanged, so bindings re-read PropertyValue.
 */
using System;

using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
   internal class WorkspaceFullPathAdapter : IPropertyAdapter
   {

      #region private member 

      private readonly IBrowsable m_ParentBrowsable;
      private readonly IVciViewModelInternal m_ViewModel;

      #endregion private member

      #region constructor

      internal WorkspaceFullPathAdapter(IBrowsable parentBrowsable, IVciViewModelInternal viewModel)
      {
         m_ParentBrowsable = parentBrowsable;
         m_ViewModel = viewModel;
      }

      #endregion constructor

      #region public member

      #region IPropertyAdapter

      /// <summary>
      /// A null value means there are no subscribers, and the add and remove accessors use that to
      /// decide when to hook and unhook the workspace events.
      /// </summary>
      private event EventHandler<PropertyAdapterUpdateEventArgs> m_PropertyChanged;

      event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
      {
         add
         {
            // The check comes before the add, so Subscribe runs only when the first handler
            // arrives and not once per handler.
            if (m_PropertyChanged == null)
            {
               Subscribe();
            }
            m_PropertyChanged += value;
         }
         remove
         {
            // The handler is removed first, so the null check below sees whether it was the last
            // one and Unsubscribe runs exactly on that transition.
            m_PropertyChanged -= value;
            if (m_PropertyChanged == null)
            {
               Unsubscribe();
            }
         }
      }

      private void Subscribe()
      {
         // If there is no workspace at this moment, nothing is hooked, and events will only start
         // once a handler is added later while a workspace exists.
         var workspace = m_ViewModel.Workspace;

         if (workspace != null)
         {
            workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyChanged +=
                  WorkspaceEntryPathChanged;

            workspace.WorkspaceEntryAddedOrDeleted += WorkspaceEntryAddedOrRemoved;

            IWorkspaceEntry workspaceEntry;
            // The entry is looked up by the parent's core object Guid. When the project has no
            // entry yet, only the workspace-level events are hooked, and
            // WorkspaceEntryAddedOrRemoved attaches to the entry once it appears.
            if (workspace.TryGetWorkspaceEntryForObject(m_ParentBrowsable.AccessService<ICoreObject>().Guid, 
               out workspaceEntry))
            {
               workspaceEntry.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.
                   PropertyChanged += WorkspaceEntryPathChanged;
            }
         }
      }

      private void Unsubscribe()
      {
         var workspace = m_ViewModel.Workspace;

         if (workspace != null)
         {
            workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyChanged -=
                  WorkspaceEntryPathChanged;

            workspace.WorkspaceEntryAddedOrDeleted -= WorkspaceEntryAddedOrRemoved;

            IWorkspaceEntry workspaceEntry;
            // The entry is looked up the same way as in Subscribe, so the handler is removed from
            // the same relative path adapter.
            if (workspace.TryGetWorkspaceEntryForObject(m_ParentBrowsable.AccessService<ICoreObject>().Guid, 
               out workspaceEntry))
            {
               workspaceEntry.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.
                   PropertyChanged -= WorkspaceEntryPathChanged;
            }
         }
      }

      private void WorkspaceAddedOrDeleted(object sender, EventArgs e)
      {
         var workspace = m_ViewModel.Workspace;

         if (workspace != null)
         {
            workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyChanged -=
                  WorkspaceEntryPathChanged;

            workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyChanged +=
                  WorkspaceEntryPathChanged;

            workspace.WorkspaceEntryAddedOrDeleted -= WorkspaceEntryAddedOrRemoved;

            workspace.WorkspaceEntryAddedOrDeleted += WorkspaceEntryAddedOrRemoved;
         }

         FirePropertyChanged();
      }

      private void WorkspaceEntryAddedOrRemoved(object sender, EventArgs e)
      {
         var workspace = m_ViewModel.Workspace;

         IWorkspaceEntry workspaceEntry;
         if (workspace != null && workspace.TryGetWorkspaceEntryForObject(m_ParentBrowsable.AccessService<ICoreObject>().Guid, out workspaceEntry))
         {
            // Removing before adding keeps exactly one attachment, even when Subscribe or an
            // earlier add/delete event already hooked this entry; removing a handler that is not
            // attached has no effect.
            workspaceEntry.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.
                  PropertyChanged -= WorkspaceEntryPathChanged;

             workspaceEntry.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.
                  PropertyChanged += WorkspaceEntryPathChanged;
         }

         // This fires even when no entry was found, for example after the entry was deleted, so
         // bindings re-read the value and see null.
         FirePropertyChanged();
      }

      private void WorkspaceEntryPathChanged(object sender, EventArgs e)
      {
         FirePropertyChanged();
      }

      /// <summary>
      /// Each raise passes new, empty event args with this adapter as the sender; it does nothing
      /// while there are no subscribers.
      /// </summary>
      protected void FirePropertyChanged()
      {
         if (m_PropertyChanged != null)
         {
            m_PropertyChanged(this, new PropertyAdapterUpdateEventArgs());
         }
      }

      public object GetService(Type serviceType)
      {
         return null;
      }

      public object PropertyValue
      {
         get
         {
            // Each guard below returns null instead of throwing, so a missing workspace, root
            // path, entry or unbuildable path all read as no value.
            IWorkspace workspace = m_ViewModel.Workspace;

            if (workspace == null)
            {
               return null;
            }

            // The 'as' cast means a root path value that is not a string is treated the same as an
            // empty one.
            if (string.IsNullOrEmpty(workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyValue as string))
            {
               return null;
            }

            // The cast requires the parent to be a ProjectBrowsable, and any other browsable
            // throws InvalidCastException. The event hooks instead take the Guid from the core
            // object service.
            var projectGuid = ((ProjectBrowsable)m_ParentBrowsable).Guid;

            IWorkspaceEntry workspaceEntry;

            if (!workspace.TryGetWorkspaceEntryForObject(projectGuid, out workspaceEntry))
            {
               return null;
            }

            ISafeDirectoryInfo workspaceRootPathSafeInfo;

            // The root path string is read again here and turned into a directory info; if that
            // fails, the property reads null.
            if (
                  !SafeDirectoryInfo.TryCreate(
                        workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyValue as string,
                        out workspaceRootPathSafeInfo))
            {
               return null;
            }

            // The entry's relative path value is cast to string, so a non-string value would throw
            // here rather than return null.
            var workspaceRelativePath = SafeRelativeFilePath.Create((string)workspaceEntry.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.PropertyValue);

            ISafeFileInfo workspaceFullPathSafeInfo;

            // The file info is built from the root directory and the relative path; if that fails,
            // the property reads null.
            if (!SafeFileInfo.TryCreate(workspaceRootPathSafeInfo, workspaceRelativePath, out workspaceFullPathSafeInfo))
            {
               return null;
            }

            // The result is returned as an ISafeFileInfo object, not as a string, which matches
            // PropertyType.
            return workspaceFullPathSafeInfo;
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
         get
         {
            return System.ComponentModel.TypeDescriptor.GetConverter(typeof(SafeFileInfo));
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
            return "WorkspaceFullPath";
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
            return typeof(ISafeFileInfo);
         }
      }
      #endregion IPropertyAdapter

      #endregion public member
   }
}
