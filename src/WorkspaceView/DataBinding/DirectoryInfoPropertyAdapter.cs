/*
 * Exposes a directory as a property value and keeps it current when that directory is renamed.
 * When the first PropertyChanged handler is added, the base class calls Subscribe, which registers
 * a callback with the workspace watcher on the directory's parent. The callback ignores everything
 * except a rename of this exact directory. It then swaps in the new directory info, subscribes
 * again, and posts FirePropertyChanged through the view model's SynchronizeInvoke with
 * BeginInvoke, so listeners are notified through that invoker and not directly from the watcher.
 */
using System;
using System.IO;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class DirectoryInfoPropertyAdapter : PropertyAdapterBase
    {
        /// <summary>
        /// Replaced on rename, so it is not readonly.
        /// </summary>
        private ISafeDirectoryInfo m_DirectoryInfo;

        private readonly IWorkspaceDirectoryWatcher m_WorkspaceWatcher;
        private readonly IVciViewModel m_VciViewModel;

        public DirectoryInfoPropertyAdapter(IBrowsable ownerBrowsable,
            string propertyName,
            Type propertyType,
            ISafeDirectoryInfo directoryInfo,
            IWorkspaceDirectoryWatcher workspaceWatcher,
            IVciViewModel vciViewModel)
            : base(ownerBrowsable, propertyName, propertyType)
        {
            m_DirectoryInfo = directoryInfo;
            m_WorkspaceWatcher = workspaceWatcher;
            m_VciViewModel = vciViewModel;
        }


        private void FileWatcherCallback(object sender, FileSystemEventArgs fileSystemArgs)
        {
            if (fileSystemArgs.ChangeType != System.IO.WatcherChangeTypes.Renamed)
                return;

            // The stored name may or may not end with a separator, so both forms are accepted; for
            // example, old path C:\ws\a matches both C:\ws\a and C:\ws\a\.
            if (m_DirectoryInfo.FullName != ((RenamedEventArgs)fileSystemArgs).OldFullPath &&
                m_DirectoryInfo.FullName != ((RenamedEventArgs)fileSystemArgs).OldFullPath + Path.DirectorySeparatorChar)
            {
                return;
            }

            // Unsubscribes first. If the new path cannot be wrapped, the adapter stays
            // unsubscribed and m_DirectoryInfo keeps whatever TryCreate assigned to its out
            // parameter.
            Unsubscribe();

            if (SafeDirectoryInfo.TryCreate(fileSystemArgs.FullPath, out m_DirectoryInfo))
            {
                Subscribe();
                ((IVciViewModelInternal)m_VciViewModel).SynchronizeInvoke.BeginInvoke((Action)FirePropertyChanged, null);
            }
        }

        protected override void Subscribe()
        {
            m_WorkspaceWatcher.SubscribeToDirectory(m_DirectoryInfo.Parent, FileWatcherCallback);
            base.Subscribe();
        }


        protected override void Unsubscribe()
        {
            m_WorkspaceWatcher.Unsubscribe(FileWatcherCallback);
            base.Unsubscribe();
        }


        protected override object GetValue()
        {
            return m_DirectoryInfo;
        }
    }
}
