using System;
using System.IO;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    /// <summary>
    /// Watches workspace files and folders for the views. A callback watches one file or folder at a
    /// time and is called on a thread-pool thread.
    /// </summary>
    public interface IWorkspaceDirectoryWatcher
    {
        void SubscribeToFile(ISafeFileInfo file, Action<object, FileSystemEventArgs> callback);

        void SubscribeToDirectory(ISafeDirectoryInfo directory, Action<object, FileSystemEventArgs> callback);

        void Unsubscribe(Action<object, FileSystemEventArgs> callback);
    }
}
