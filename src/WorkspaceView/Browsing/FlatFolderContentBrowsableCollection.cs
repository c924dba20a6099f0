/*
 * Keeps a flat list of rows for the entries of the current workspace folder. The list is rebuilt
 * whenever the current-directory adapter changes and patched as the directory watcher reports
 * changes. ReloadCollection disposes every row, drops both watcher subscriptions and validates the
 * current and root paths. It then either adds one placeholder row, or subscribes to the current
 * folder and to the root's parent and lets InitialLoadBrowsables fill the rows. Folder events are
 * marshalled to the UI thread and add or remove single rows, while root events trigger a full
 * reload. AddBrowsable and RemoveBrowsable swap an EmptyFolderBrowsable placeholder out and in as
 * the list refills and empties.
 */
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;
using System;
using System.Collections.Generic;
using System.IO;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
#pragma warning disable S3881 // "IDisposable" should be implemented correctly
    /// <summary>
    /// Represents the flat content of the current workspace folder.
    /// </summary>
    /// <seealso cref="T:Siemens.Automation.Basics.Browsing.BrowsableCollection" />
    internal class FlatFolderContentBrowsableCollection : BrowsableCollection
	{
		/// <summary>
		/// Written only through the out arguments of ReloadCollection's TryCreate calls. Because of
		/// the short-circuit ||, m_RootDirectory keeps its earlier value when the current path
		/// fails.
		/// </summary>
		private ISafeDirectoryInfo m_CurrentFolder;
		private ISafeDirectoryInfo m_RootDirectory;
		/// <summary>
		/// Changes to this adapter trigger reloads. The root adapter is only read during a reload.
		/// </summary>
		private readonly CurrentDirectoryPropertyAdapter m_CurrentDirectoryPropertyAdapter;
		private readonly RootDirectoryPropertyAdapter m_RootDirectoryPropertyAdapter;
		/// <summary>
		/// Cast to IVciViewModelInternal wherever the watcher or SynchronizeInvoke is needed.
		/// </summary>
		private readonly IVciViewModel m_VciViewModel;
		private readonly IFileInfoParserServiceManager m_FileInfoParserServiceManager;

		/// <summary>
		/// Initialize a new instance of the <see cref="T:Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing.FlatFolderContentBrowsableCollection" /> class.
		/// </summary>
		/// <param name="currentDirectoryPropertyAdapter"><see cref="T:Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding.CurrentDirectoryPropertyAdapter" />.</param>
		/// <param name="rootDirectoryPropertyAdapter"><see cref="T:Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding.RootDirectoryPropertyAdapter" />.</param>
		/// <param name="vciViewModel">The <see cref="T:System.IServiceProvider" /> that provides access to the VCI services.</param>
		/// <param name="fileInfoParserServiceManager">The <see cref="T:Siemens.Automation.Vci.Client.BL.IFileInfoParserServiceManager" />.</param>
		internal FlatFolderContentBrowsableCollection(
			CurrentDirectoryPropertyAdapter currentDirectoryPropertyAdapter,
			RootDirectoryPropertyAdapter rootDirectoryPropertyAdapter, IVciViewModel vciViewModel,
			IFileInfoParserServiceManager fileInfoParserServiceManager)
		{
			m_CurrentDirectoryPropertyAdapter = currentDirectoryPropertyAdapter;
			// Hooked before the first load and unhooked only in Dispose.
			m_CurrentDirectoryPropertyAdapter.PropertyChanged += CurrentDirectoryPropertyAdapter_PropertyChanged;
			m_VciViewModel = vciViewModel;
			m_RootDirectoryPropertyAdapter = rootDirectoryPropertyAdapter;
			m_FileInfoParserServiceManager = fileInfoParserServiceManager;
			// Fills the list during construction, so it is populated before any caller reads it.
			ReloadCollection();
		}

		private void CurrentDirectoryPropertyAdapter_PropertyChanged(object sender,
			PropertyAdapterUpdateEventArgs e)
		{
			// Drops change notifications that arrive after disposal instead of rebuilding a
			// disposed collection.
			if (IsDisposed)
			{
				return;
			}
			ReloadCollection();
		}

		/// <summary>
		/// Refills the entire collection.
		/// </summary>
		internal void ReloadCollection()
		{
			// Old rows are disposed before any new ones are built.
			DisposeAndClearAllBrowsables();

			var workspaceDirectoryWatcher = ((IVciViewModelInternal)m_VciViewModel).WorkspaceDirectoryWatcher;

			// Both subscriptions are dropped before any return below, so a placeholder result
			// leaves no watching behind.
			workspaceDirectoryWatcher.Unsubscribe(DirectoryChangedCallback);
			workspaceDirectoryWatcher.Unsubscribe(RootDirectoryChangedCallback);
			var currentDirectoryString = m_CurrentDirectoryPropertyAdapter.PropertyValue as string;
			var rootDirectoryString = m_RootDirectoryPropertyAdapter.PropertyValue as string;
			// The as casts turn a non-string value into null, so that, like an empty or whitespace
			// path on either side, ends with a single "unconfigured" row.
			if (string.IsNullOrWhiteSpace(currentDirectoryString) ||
				string.IsNullOrWhiteSpace(rootDirectoryString))
			{
				AddBrowsable(new MissingOrInvalidBrowsable(
					MultilingualTextFactory.CreateResourceBased("WorkspaceUnconfigured", GetType())
						.ToString(),
					m_VciViewModel));
				return;
			}
			// A path that is set but not valid also gets one placeholder row and no watching.
			if (!SafeDirectoryInfo.TryCreate(currentDirectoryString, out m_CurrentFolder) ||
				!SafeDirectoryInfo.TryCreate(rootDirectoryString, out m_RootDirectory))
			{
				AddBrowsable(new MissingOrInvalidBrowsable(
					MultilingualTextFactory.CreateResourceBased("InvalidPath", GetType(), currentDirectoryString)
						.ToString(),
					m_VciViewModel));
				return;
			}
			// A missing current folder is not watched; InitialLoadBrowsables then shows the
			// "CurrentFolderMissing" row.
			if (m_CurrentFolder.Exists)
			{
				workspaceDirectoryWatcher.SubscribeToDirectory(m_CurrentFolder,
					DirectoryChangedCallback);
			}
			// The root is watched through its parent so that creating, deleting or renaming the
			// root folder itself is reported. A root without a parent is not watched.
			if (m_RootDirectory.Parent != null && m_RootDirectory.Parent.Exists)
			{
				workspaceDirectoryWatcher.SubscribeToDirectory(m_RootDirectory.Parent,
					RootDirectoryChangedCallback);
			}
			InitialLoadBrowsables();
		}

		/// <summary>
		/// Every event type is marshalled; filtering by change type happens on the UI thread.
		/// </summary>
		private void DirectoryChangedCallback(object sender,
			FileSystemEventArgs fileSystemArguments)
		{
			// called from different thread so we need to invoke it
			((IVciViewModelInternal)m_VciViewModel).SynchronizeInvoke.Invoke(
				new Action(() => { PerformDirectoryChangedCallback(fileSystemArguments); }), null);
		}

		/// <summary>
		/// Runs on the UI thread. Only Created and Deleted are handled; changes and renames inside
		/// the folder are ignored, and so are created hidden, system and temporary entries, as in
		/// the initial load.
		/// </summary>
		private void PerformDirectoryChangedCallback(FileSystemEventArgs fileSystemArguments)
		{
			if (IsDisposed)
			{
				return;
			}

			if (fileSystemArguments.ChangeType == WatcherChangeTypes.Created)
			{
				var fullPath = fileSystemArguments.FullPath;
				// Attributes are read only while the entry still exists. An entry already gone
				// when the event is handled gets 0 and passes the filter.
				var attributes = File.Exists(fullPath) || Directory.Exists(fullPath) ? File.GetAttributes(fullPath) : 0;
				if ((attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary)) != 0)
				{
					return;
				}
				IBrowsable newBrowsable;
				// Directory.Exists decides the row kind; anything else, including a vanished
				// entry, becomes a FileBrowsable.
				if (Directory.Exists(fullPath))
				{
					SafeDirectoryInfo.TryCreate(fullPath, out var directory);
					newBrowsable = new SubfolderBrowsable(directory, m_VciViewModel);
				}
				else
				{
					SafeFileInfo.TryCreate(fullPath, out var file);
					newBrowsable = new FileBrowsable(file, m_VciViewModel, m_FileInfoParserServiceManager);
				}
				// When the folder showed only the empty placeholder, AddBrowsable removes it
				// first, so the new entry replaces it.
				AddBrowsable(newBrowsable);
			}
			else if (fileSystemArguments.ChangeType == WatcherChangeTypes.Deleted)
			{
				var deletedItemFullPath = fileSystemArguments.FullPath;
				// Only the first matching row is removed, and the break stops the enumeration
				// right after the list changes.
				foreach (var browsableItem in this)
				{
					if (browsableItem is SubfolderBrowsable subfolderBrowsable)
					{
						// Both forms are compared because the directory name may end in a
						// separator. For a deleted path C:\ws\a, a row whose FullName is C:\ws\a\
						// also matches. The comparison is an exact, case-sensitive string match.
						if (subfolderBrowsable.Directory.FullName == deletedItemFullPath ||
							subfolderBrowsable.Directory.FullName ==
							deletedItemFullPath + Path.DirectorySeparatorChar)
						{
							RemoveBrowsable(browsableItem);
							break;
						}
					}
					if (browsableItem is FileBrowsable fileBrowsable)
					{
						// File rows need an exact FullName match. Placeholder and parent rows
						// never match.
						if (fileBrowsable.ParsedFile.FileInfo.FullName == deletedItemFullPath)
						{
							RemoveBrowsable(browsableItem);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs on the watcher thread and marshals a reload only when the event concerns the root
		/// folder itself. Other changes in the root's parent are ignored.
		/// </summary>
		private void RootDirectoryChangedCallback(object sender,
			FileSystemEventArgs fileSystemArguments)
		{
			// called from different thread so we need to invoke it
			if (fileSystemArguments.ChangeType == WatcherChangeTypes.Renamed)
			{
				// A rename matches when either the old or the new path is the root. Renaming the
				// root away and renaming something into its place both reload.
				var renamedFileArguments = (RenamedEventArgs)fileSystemArguments;
				if (renamedFileArguments.OldFullPath == m_RootDirectory.FullName ||
					renamedFileArguments.OldFullPath + Path.DirectorySeparatorChar ==
					m_RootDirectory.FullName ||
					renamedFileArguments.FullPath == m_RootDirectory.FullName ||
					renamedFileArguments.FullPath + Path.DirectorySeparatorChar ==
					m_RootDirectory.FullName)
				{
					((IVciViewModelInternal)m_VciViewModel).SynchronizeInvoke.BeginInvoke(
						new Action(ReloadCollection), null);
				}
			}
			else if (fileSystemArguments.ChangeType == WatcherChangeTypes.Created ||
					 fileSystemArguments.ChangeType == WatcherChangeTypes.Deleted)
			{
				// Each path is also compared with a separator appended, since the root's FullName
				// may end in one.
				if (fileSystemArguments.FullPath == m_RootDirectory.FullName ||
					fileSystemArguments.FullPath + Path.DirectorySeparatorChar ==
					m_RootDirectory.FullName)
				{
					((IVciViewModelInternal)m_VciViewModel).SynchronizeInvoke.BeginInvoke(
						new Action(ReloadCollection), null);
				}
			}
		}

		private void InitialLoadBrowsables()
		{
			try
			{
				// The finally resumes events and raises one invalidating change event, even after
				// the early return or an exception.
				SuspendEvents();

				// The parent-directory row comes first unless the current folder's FullName equals
				// the root's.
				if (m_RootDirectory.FullName != m_CurrentFolder.FullName)
				{
					AddBrowsable(new ParentDirectoryBrowsable(m_CurrentFolder.Parent, m_VciViewModel));
				}

				// For a missing folder, the optional parent row is followed only by a
				// "CurrentFolderMissing" row.
				if (!m_CurrentFolder.Exists)
				{
					AddBrowsable(new MissingOrInvalidBrowsable(
						MultilingualTextFactory.CreateResourceBased("CurrentFolderMissing", GetType())
							.ToString(),
						m_VciViewModel));
					return;
				}

				try
				{
					// Rows are added in a fixed order: visible valid subfolders, invalid directory
					// names, visible valid files, then invalid file names.
					foreach (var directory in m_CurrentFolder.GetValidDirectories())
					{
						SafeDirectoryInfo.TryCreate(directory.FullName, out var newDirectory);
						{
							// Skips hidden, system and temporary entries, the same filter the
							// Created handler applies.
							if (!newDirectory.Attributes.HasFlag(FileAttributes.Hidden)
								&& !newDirectory.Attributes.HasFlag(FileAttributes.System)
								&& !newDirectory.Attributes.HasFlag(FileAttributes.Temporary))
							{
								var newBrowsable = new SubfolderBrowsable(newDirectory, m_VciViewModel);
								AddBrowsable(newBrowsable);
							}
						}
					}
					foreach (var invalidDirectoryName in m_CurrentFolder.GetInvalidDirectoryNames())
					{
						var newBrowsable = new MissingOrInvalidBrowsable(invalidDirectoryName, m_VciViewModel);
						AddBrowsable(newBrowsable);
					}

					foreach (var file in m_CurrentFolder.GetValidFiles())
					{
						if (!file.Attributes.HasFlag(FileAttributes.Hidden)
							&& !file.Attributes.HasFlag(FileAttributes.System)
							&& !file.Attributes.HasFlag(FileAttributes.Temporary))
						{
							var newBrowsable = new FileBrowsable(file, m_VciViewModel, m_FileInfoParserServiceManager);
							AddBrowsable(newBrowsable);
						}
					}

					foreach (var invalidFileName in m_CurrentFolder.GetInvalidFileNames())
					{
						var newBrowsable = new InvalidFileBrowsable(invalidFileName, m_CurrentFolder, m_VciViewModel);
						AddBrowsable(newBrowsable);
					}
				}
				catch (UnauthorizedAccessException)
				{
					// An access error partway through keeps the rows added so far and appends an
					// "InvalidPermission" row.
					AddBrowsable(new MissingOrInvalidBrowsable(
						MultilingualTextFactory.CreateResourceBased("InvalidPermission", GetType())
							.ToString(),
						m_VciViewModel));
				}
				// The placeholder appears only when nothing was added. An empty root folder shows
				// it, while an empty subfolder shows just the parent row.
				if (Count == 0)
				{
					AddBrowsable(new EmptyFolderBrowsable(m_CurrentFolder, m_VciViewModel));
				}
			}
			finally
			{
				ResumeEvents();
				InvokeCollectionChangedEvent(new BrowsableCollectionChangedEventArgsInvalid(
					new List<BrowsableCollectionEventArgs>()));
			}
		}

		private bool AddBrowsable(IBrowsable element)
		{
			// For example, if the list holds only the placeholder, Count is 1 and this[0] is
			// EmptyFolderBrowsable, so the placeholder is removed before Add.
			if (Count == 1 && this[0] is EmptyFolderBrowsable)
			{
				Remove(this[0]);
			}
			return Add(element);
		}

		/// <summary>
		/// The removed item is disposed. Removing the last item puts the empty-folder placeholder back.
		/// </summary>
		private bool RemoveBrowsable(IBrowsable element)
		{
			// retVal reports whether the element was in the list; the element is disposed either
			// way.
			var retVal = Remove(element);
			(element as IDisposable)?.Dispose();
			if (Count == 0)
			{
				// When the placeholder is added, its Add result is returned instead of retVal.
				return Add(new EmptyFolderBrowsable(m_CurrentFolder, m_VciViewModel));
			}
			return retVal;
		}

		private void DisposeAndClearAllBrowsables()
		{
			// Once the collection is disposed, this does nothing.
			if (IsDisposed)
			{
				return;
			}
			try
			{
				SuspendEvents();
				// Removes index 0 until the list is empty. With events suspended, observers see
				// one invalidation rather than one per row.
				while (Count > 0)
				{
					var browsable = this[0];
					DisposeAndRemoveBrowsable(browsable);
				}
			}
			finally
			{
				ResumeEvents();
				InvokeCollectionChangedEvent(new BrowsableCollectionChangedEventArgsInvalid(
					new List<BrowsableCollectionEventArgs>()));
			}
		}

		private void DisposeAndRemoveBrowsable(IBrowsable browsable)
		{
			(browsable as IDisposable)?.Dispose();
			// Callers pass this[0], which is why removal is by index 0.
			RemoveAt(0);
		}

		protected override void Dispose(bool disposing)
		{
			// Unhooked even when finalizing, so the adapter and the watcher stop calling back into
			// this instance.
			m_CurrentDirectoryPropertyAdapter.PropertyChanged -= CurrentDirectoryPropertyAdapter_PropertyChanged;
			((IVciViewModelInternal)m_VciViewModel).WorkspaceDirectoryWatcher.Unsubscribe(DirectoryChangedCallback);
			((IVciViewModelInternal)m_VciViewModel).WorkspaceDirectoryWatcher.Unsubscribe(RootDirectoryChangedCallback);
			// Rows are disposed only on explicit disposal, not during finalization.
			if (disposing)
			{
				DisposeAndClearAllBrowsables();
			}
			base.Dispose(disposing);
		}
	}
#pragma warning restore S3881 // "IDisposable" should be implemented correctly
}
