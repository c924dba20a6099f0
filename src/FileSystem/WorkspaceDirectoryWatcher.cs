using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.FileSystem
{
    /// <summary>
    /// Each callback owns at most one watcher. Subscribing the same callback again disposes its
    /// previous watcher and replaces it.
    /// </summary>
    [Private]
    internal class WorkspaceDirectoryWatcher : IWorkspaceDirectoryWatcher, IDisposable
    {
        // A collection of all file system watchers that has subscribed to be notified
        // about events along with the callback that has been subscribed
        private ConcurrentDictionary<Action<object, FileSystemEventArgs>, FileSystemWatcher> m_Watchers =
            new ConcurrentDictionary<Action<object, FileSystemEventArgs>, FileSystemWatcher>();

        /// <summary>
        /// Whether this object has been disposed
        /// </summary>
        private bool m_IsDisposed = false;

        /// <summary>
        /// Subscribe for changes to the given file.
        /// If the file doesn't exist, it can later be created
        /// and then the subscription will raise an event when that happens.
        /// The specified callback will be invoked on a background thread.
        /// </summary>
        public void SubscribeToFile(ISafeFileInfo file, Action<object, FileSystemEventArgs> callback)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (m_IsDisposed)
            {
                // we are just in shutdown process and we have already
                // disposed this class. So just return.
                return;
            }

            // A missing directory ends the call silently with no watcher. This means a file can be
            // created later, but its folder cannot.
            if (!Directory.Exists(file.DirectoryName))
            {
                // directory doesn't exist, avoid FileSystemWatcher throwing
                // an exception that way
                return;
            }

            // Filter is set to the file name, so only that one file in its folder raises events.
            var watcher = new FileSystemWatcher {Filter = file.Name};

            // We are excluding Argument Exception from failing the product as this is
            // an edge case that will not validly occur.
            try
            {
                watcher.Path = file.DirectoryName;
            }
            catch (ArgumentException)
            {
                watcher.Dispose();
                return;
            }
            FileSystemEventHandler changedOrCreatedEvent =
                (s, e) => OnChanged(s, e, callback);
            // this handler is too generic with just the EventHandler<FileSystemEventArgs> defintion.
            // Cast it into what we need.
            RenamedEventHandler renamedEvent = (s, e) => OnChanged(s, e, callback);
            watcher.Changed += changedOrCreatedEvent;
            watcher.Deleted += changedOrCreatedEvent;
            watcher.Created += changedOrCreatedEvent;
            watcher.Renamed += renamedEvent;
            try
            {
                // On failure the watcher is disposed and nothing is registered, so the caller gets
                // no events and no error.
                watcher.EnableRaisingEvents = true;
            }
            catch (FileNotFoundException)
            {
                // .NET's FileSystemWatcher.EnableRaisingEvents throws a FileNotFoundException whenever the path is null or the native file system calls fail to register
                // the path for watching.
                // Therefore, the path is then probably invalid (which was never checked by the custom FileSystemWatcherData API before .NET 4.7) or there was a double containment watching conflict in the kernel
                // both for which we can't react at this time.
                watcher.Dispose();
                return;
            }

            // The watcher is added only after EnableRaisingEvents succeeds, so the dictionary
            // never holds an inactive watcher.
            m_Watchers.AddOrUpdate(callback,
                                   watcher,
                                   (key, existingWatcher) =>
                                       {
                                           DisposeOfWatcher(existingWatcher);
                                           return watcher;
                                       });
        }

        public void Unsubscribe(Action<object, FileSystemEventArgs> callback)
        {
            if (m_IsDisposed)
            {
                // we are just in shutdown process and we have already
                // disposed this class. So just return.
                return;
            }

            FileSystemWatcher watcher;
            if (m_Watchers.TryRemove(callback, out watcher))
            {
                DisposeOfWatcher(watcher);
            }
        }

        /// <summary>
        /// Subscribe for changes to the given directory.
        /// If the directory doesn't exist, this method will throw an exception.
        /// The specified callback will be invoked on a background thread.
        /// </summary>
        public void SubscribeToDirectory(ISafeDirectoryInfo directory, Action<object, FileSystemEventArgs> callback)
        {
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            if (m_IsDisposed)
            {
                // we are just in shutdown process and we have already
                // disposed this class. So just return.
                return;
            }

            // Unlike SubscribeToFile, there is no existence check here, so setting Path on a
            // missing directory throws out of this method.
            var watcher = new FileSystemWatcher
                              {
                                  Path = directory.FullName
                              };

            FileSystemEventHandler changedOrCreatedEvent = 
                (s, e) => OnChanged(s, e, callback);

            // this handler is too generic with just the EventHandler<FileSystemEventArgs> defintion.
            // Cast it into what we need.
            RenamedEventHandler renamedEvent =
                (s, e) => OnChanged(s, e, callback);

            watcher.Changed += changedOrCreatedEvent;
            watcher.Deleted += changedOrCreatedEvent;
            watcher.Created += changedOrCreatedEvent;
            watcher.Renamed += renamedEvent;

            try
            {
                watcher.EnableRaisingEvents = true;
            }
            catch (FileNotFoundException)
            {
                // .NET's FileSystemWatcher.EnableRaisingEvents throws a FileNotFoundException whenever the path is null or the native file system calls fail to register
                // the path for watching.
                // Therefore, the path is then probably invalid (which was never checked by the custom FileSystemWatcherData API before .NET 4.7) or there was a double containment watching conflict in the kernel
                // both for which we can't react at this time.
                watcher.Dispose();
                return;
            }

            m_Watchers.AddOrUpdate(callback,
                                   watcher,
                                   (key, existingWatcher) =>
                                   {
                                       DisposeOfWatcher(existingWatcher);
                                       return watcher;
                                   });
        }

        private void OnChanged(object s, FileSystemEventArgs e, Action<object, FileSystemEventArgs> callback)
        {
            // This handler is getting called on a thread that isn't supposed to do file operations at this stage.
            // Thus, we queue the actual callback on a new thread.
            ThreadPool.QueueUserWorkItem(state => callback(s, e));
        }

        public void Dispose()
        {
            if (m_IsDisposed)
            {
                return;
            }

            // Later Subscribe and Unsubscribe calls check this flag and return early, before
            // touching the dictionary that is nulled below.
            m_IsDisposed = true;

            // assigning the list to a locally variable and then setting the member variable to null.
            // this is to enforce the construct that the list cannot be accessed after the dispose was completed.
            var watchers = m_Watchers;
            m_Watchers = null;

            foreach (var watcher in watchers)
            {
                DisposeOfWatcher(watcher.Value);
            }
        }

        private void DisposeOfWatcher(FileSystemWatcher watcher)
        {
            // Raising is stopped before Dispose so that no further events are queued while the
            // watcher is torn down.
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }
    }
}
