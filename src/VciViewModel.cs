/*
 * Creates and owns the per-workspace view objects: the project and workspace view models, the
 * directory watcher, sync selections, retention handling and the filter combobox adapter. The
 * child view models receive this instance and cast it to IVciViewModelInternal inside their own
 * constructors, reading ProjectBrowsableFactory and Workspace. That is why those fields are
 * assigned before the children are created. The accessors return the same instances for the life
 * of the object, and Dispose tears down the factory, both views and the watcher.
 */
using System;
using System.ComponentModel;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;
using Siemens.Automation.Vci.ViewModel.UI.FileSystem;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Basics.Extensions;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    [PrivateAttribute]
    internal class VciViewModel : IVciViewModel, IVciViewModelInternal
    {
        private readonly ProjectViewModel m_ProjectView;
        private readonly WorkspaceViewModel m_WorkspaceView;
        private readonly IWorkspaceDirectoryWatcher m_WorkspaceDirectoryWatcher;
        private readonly ISynchronizeInvoke m_SynchronizeInvoke;
        private readonly SyncSelectionHandler m_SyncSelectionHandler;
        private readonly RetentionHandler m_RetentionHandler;
        private readonly IWorkspace m_Workspace;
        private readonly FilterComboboxPropertyAdapter m_FilterComboboxAdapter;
        private readonly ICorePersistence m_CorePersistence;
        private readonly ProjectBrowsableFactory m_ProjectBrowsableFactory;

        internal VciViewModel(IVciClientProvider[] vciClientProvider, IWorkingContext workingContext, IWorkspaceStorageQueryHelper storageQueryHelper,
            ICoreObject startObject)
        {
            // Must exist before ProjectViewModel is constructed, because that constructor calls
            // GetProjectBrowsable on it through this instance.
            m_ProjectBrowsableFactory = new ProjectBrowsableFactory();
            // Throws if startObject is null; the workspace service is read from the start
            // object itself, not from the working context.
            m_Workspace = startObject.GetService<IWorkspace>();
            m_WorkspaceDirectoryWatcher = new WorkspaceDirectoryWatcher();

            m_SyncSelectionHandler = new SyncSelectionHandler();

            // Both services are resolved by name from the working context's DlcResolver and are
            // only handed out through the accessors below.
            m_SynchronizeInvoke = workingContext.DlcResolver.Get<ISynchronizeInvoke>("Siemens.Automation.Basics.Synchronizer.ThreadSynchronizer");
            m_CorePersistence = workingContext.DlcResolver.Get<ICorePersistence>("Siemens.Automation.ObjectFrame.CorePersistence");

            // The workspace view model reads Workspace through this instance, which is why
            // m_Workspace is assigned earlier in the constructor.
            m_ProjectView = new ProjectViewModel(vciClientProvider, this, workingContext, storageQueryHelper);
            m_WorkspaceView = new WorkspaceViewModel(this, workingContext);

            //Initially set to the mode "ShowAllObjects" (is the default mode).
            m_FilterComboboxAdapter = new FilterComboboxPropertyAdapter(FilterMode.ShowAllObjects, this);

            // The retention handler is built on the filter adapter, so it has to come after it.
            m_RetentionHandler = new RetentionHandler(m_FilterComboboxAdapter);
        }

        public IProjectViewModel ProjectViewModel => m_ProjectView;

        public IWorkspaceViewModel WorkspaceViewModel => m_WorkspaceView;

        public void Dispose()
        {
            // The factory cache is cleared first, then the project view disposes its browsable
            // container, then the workspace view disposes its collections, and last the watcher is
            // disposed.
            m_ProjectBrowsableFactory.Clear();
            m_ProjectView.Dispose();
            m_WorkspaceView.Dispose();
            ((IDisposable)m_WorkspaceDirectoryWatcher).Dispose();
        }

        public IWorkspaceDirectoryWatcher WorkspaceDirectoryWatcher => m_WorkspaceDirectoryWatcher;

        public ISynchronizeInvoke SynchronizeInvoke => m_SynchronizeInvoke;

        public ISyncSelectionHandler SyncSelections => m_SyncSelectionHandler;

        public IRetentionHandler RetainedBrowsables => m_RetentionHandler;

        public IWorkspace Workspace => m_Workspace;

        public IPropertyAdapter FilterComboboxAdapter => m_FilterComboboxAdapter;

        public ICorePersistence CorePersistence => m_CorePersistence;

        public ProjectBrowsableFactory ProjectBrowsableFactory => m_ProjectBrowsableFactory;
    }
}
