/*
 * Holds the parsed info of one file and refreshes it whenever the workspace watcher reports a
 * change to that file. When the first PropertyChanged handler is added, the base class calls
 * Subscribe, which registers the callback for the file. On a change, the callback unsubscribes and
 * parses the file again at the reported path. It then subscribes to that path and posts
 * FirePropertyChanged through the view model's SynchronizeInvoke.
 */
using System;
using System.IO;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class FileInfoPropertyAdapter : PropertyAdapterBase
    {
        private IParsedFileInfo m_ParsedFileInfo;

        private readonly IWorkspaceDirectoryWatcher m_WorkspaceWatcher;
        private readonly IFileInfoParserServiceManager m_FileInfoParserServiceManager;
        private readonly IVciViewModel m_VciViewModel;

        public FileInfoPropertyAdapter(IBrowsable ownerBrowsable,
            string propertyName, Type propertyType,
            ISafeFileInfo fileInfo,
            IWorkspaceDirectoryWatcher workspaceWatcher,
            IFileInfoParserServiceManager fileInfoParserServiceManager,
            IVciViewModel vciViewModel)
            : base(ownerBrowsable, propertyName, propertyType)
        {
            m_WorkspaceWatcher = workspaceWatcher;
            m_FileInfoParserServiceManager = fileInfoParserServiceManager;
            // Parsed here, so the adapter has a value before anyone subscribes.
            m_ParsedFileInfo = m_FileInfoParserServiceManager.GetParsedFileInfo(fileInfo);
            m_VciViewModel = vciViewModel;
        }

        private void FileWatcherCallback(object sender, FileSystemEventArgs fileSystemArgs)
        {
            // Any change type triggers a re-parse. The event's FullPath, which for a rename is the
            // new name, becomes the watched file.
            Unsubscribe();

            // If the path cannot be wrapped, the old parsed info stays, the adapter is no longer
            // subscribed, and no change is reported.
            if (SafeFileInfo.TryCreate(fileSystemArgs.FullPath, out var fileInfo))
            {
                m_ParsedFileInfo = m_FileInfoParserServiceManager.GetParsedFileInfo(fileInfo);
                Subscribe();

                ((IVciViewModelInternal)m_VciViewModel).SynchronizeInvoke.BeginInvoke((Action)FirePropertyChanged, null);
            }
        }


        protected override void Subscribe()
        {
            m_WorkspaceWatcher.SubscribeToFile(m_ParsedFileInfo.FileInfo, FileWatcherCallback);
            base.Subscribe();
        }


        protected override void Unsubscribe()
        {
            m_WorkspaceWatcher.Unsubscribe(FileWatcherCallback);
            base.Unsubscribe();
        }


        protected override object GetValue()
        {
            return m_ParsedFileInfo;
        }
    }
}
