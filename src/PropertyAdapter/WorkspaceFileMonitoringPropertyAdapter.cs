/*
 * Wraps a full-path adapter and adds file watching. It passes the path value and most metadata
 * through unchanged. It raises its own PropertyChanged when the wrapped path changes and when the
 * watched file changes on disk. Watching starts with the first handler added and stops when the
 * last one is removed, and watcher callbacks are queued onto the view model's synchronizing
 * invoker.
 */
using System;
using System.ComponentModel;
using System.IO;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
    /// <summary>
    /// A adapter that monitors a file for changes and fires a property modified event.
    /// </summary>
    class WorkspaceFileMonitoringPropertyAdapter : IPropertyAdapter
    {
        /// <summary>
        /// Supplies the value and nearly all metadata; its value is watched when it is an
        /// ISafeFileInfo.
        /// </summary>
        private readonly IPropertyAdapter m_WorkspaceFullPathAdapter;
        private readonly IWorkspaceDirectoryWatcher m_WorkspaceDirectoryWatcher;
        private readonly IVciViewModel m_VciViewModel;

        public WorkspaceFileMonitoringPropertyAdapter(IPropertyAdapter fullPathAdapter, IVciViewModel vciViewModel)
        {
            m_WorkspaceFullPathAdapter = fullPathAdapter;
            m_VciViewModel = vciViewModel;
            // The view model must also implement IVciViewModelInternal; otherwise this cast
            // throws.
            m_WorkspaceDirectoryWatcher = ((IVciViewModelInternal)m_VciViewModel).WorkspaceDirectoryWatcher;
        }

        public object GetService(Type serviceType)
        {
            // Assumes the path adapter implements IServiceProvider.
            return ((IServiceProvider)m_WorkspaceFullPathAdapter).GetService(serviceType);
        }

        #region PropertyValue
        /// <summary>
        /// Direct access to the property value
        /// </summary>
        public object PropertyValue
        {
            // The path value is passed through unchanged.
            get { return m_WorkspaceFullPathAdapter.PropertyValue; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Sets the property value of the property adapter without firing the changed event.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetValueWithoutCommand(object value)
        {
            throw new NotSupportedException("This property adater doesn't support setting the property value.");
        }
        #endregion

        /// <summary>
        /// Private backing delegate; null means there are no subscribers, which decides when
        /// watching starts and stops.
        /// </summary>
        private event EventHandler<PropertyAdapterUpdateEventArgs> m_PropertyChanged;
        public event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged
        {
            add
            {
                // Subscribe runs only when the handler list goes from empty to non-empty. For
                // example, two adds subscribe once, removing one keeps watching, and removing the
                // second unsubscribes.
                if(m_PropertyChanged == null)
                {
                    Subscribe();
                }
                m_PropertyChanged += value;
            }

            remove
            {
                m_PropertyChanged -= value;
                // Removing a handler that was never added leaves a null list null, so Unsubscribe
                // runs again in that case.
                if(m_PropertyChanged == null)
                {
                    Unsubscribe();
                }
            }
        }

        private void Subscribe()
        {
            m_WorkspaceFullPathAdapter.PropertyChanged += WorkspaceFullPathPropertyChanged;

            // The path adapter is watched even when there is no file yet, so a later path can
            // still start file watching.
            var safeFileInfo = PropertyValue as ISafeFileInfo;
            if(safeFileInfo != null)
            {
                m_WorkspaceDirectoryWatcher.SubscribeToFile(safeFileInfo, FileWatcherCallback);
            }
        }

        private void Unsubscribe()
        {
            m_WorkspaceFullPathAdapter.PropertyChanged -= WorkspaceFullPathPropertyChanged;
            // The watcher is released by callback, which drops whatever file this adapter last
            // subscribed to.
            m_WorkspaceDirectoryWatcher.Unsubscribe(FileWatcherCallback);
        }

        private void WorkspaceFullPathPropertyChanged(object sender, EventArgs e)
        {
            // The old watch is dropped before the new file is subscribed, so only the current file
            // is watched; the event fires even when the new value has no file.
            m_WorkspaceDirectoryWatcher.Unsubscribe(FileWatcherCallback);

            var safeFileInfo = PropertyValue as ISafeFileInfo;
            if (safeFileInfo != null)
            {
                m_WorkspaceDirectoryWatcher.SubscribeToFile(safeFileInfo, FileWatcherCallback);
            }

            FirePropertyChanged();
        }

        protected void FirePropertyChanged()
        {
            // Each raise uses fresh, empty arguments with no PropertyChangedReason set.
            m_PropertyChanged?.Invoke(this, new PropertyAdapterUpdateEventArgs());
        }

        /// <summary>
        /// BeginInvoke only queues the raise and returns, so handlers run later on the invoker's
        /// thread. The file-system arguments are ignored, so any kind of change triggers the event.
        /// </summary>
        private void FileWatcherCallback(object sender, FileSystemEventArgs fileSystemArgs)
        {
            ((IVciViewModelInternal)m_VciViewModel).SynchronizeInvoke.BeginInvoke(new Action(FirePropertyChanged), null); // needs to be done async because we are in a different thread here
        }

        /// <summary>
        /// This and the members below delegate to the path adapter; only PropertyName is this
        /// adapter's own.
        /// </summary>
        public TypeConverter TypeConverter
        {
            get { return m_WorkspaceFullPathAdapter.TypeConverter; }
        }

        public object TypeEditor
        {
            get { return m_WorkspaceFullPathAdapter.TypeEditor; }
        }

        public bool ReadOnly
        {
            get { return m_WorkspaceFullPathAdapter.ReadOnly; }
        }

        public bool Browsable
        {
            get { return m_WorkspaceFullPathAdapter.Browsable; }
        }

        public bool Enable
        {
            get { return m_WorkspaceFullPathAdapter.Enable; }
         }

        public string PropertyName
        {
            get { return "WorkspaceFileMonitoring"; }
        }

        public object PropertyOwner
        {
            get { return m_WorkspaceFullPathAdapter.PropertyOwner; }
        }

        public Type PropertyType
        {
			get { return m_WorkspaceFullPathAdapter.PropertyType; }
        }
    }
}
