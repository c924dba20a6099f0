/*
 * Supplies the workspace side of the VCI view: path and enabled-state adapters derived from the
 * workspace root path, a filtered flat listing of the current folder, a default clipboard target,
 * a generic browser, and direct access to the configured version control add-in. The root
 * directory adapter wraps the workspace's root path adapter, and the current directory and enabled
 * adapters are both built on it. GetBrowsables builds the folder listing lazily and reuses it
 * until it is disposed. RefreshWorkspaceView reloads that listing in place, and Dispose releases
 * it so that the next GetBrowsables builds a fresh one.
 */
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;
using Siemens.Automation.Vci.Util;
using Siemens.Automation.Vci.Workflow.BL.CommandData;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Client.BL;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    [PrivateAttribute]
    internal class WorkspaceViewModel : IWorkspaceViewModel
    {
        private readonly CurrentDirectoryPropertyAdapter m_CurrentDirectoryPropertyAdapter;
        private readonly RootDirectoryPropertyAdapter m_RootDirectoryPropertyAdapter;
        private VciFilteringBrowsableCollection m_FilteringBrowsableCollection;
        private FlatFolderContentBrowsableCollection m_FlatFolderContentBrowsableCollection;
        private readonly WorkspaceEnabledPropertyAdapter m_WorkspaceEnabledPropertyAdapter;
        private readonly IBrowsable m_DefaultClipboardTargetBrowsable;
        private readonly IVciViewModel m_VciViewModel;
        private readonly IGenericBrowser m_GenericBrowser;
        private readonly IFileInfoParserServiceManager m_FileInfoParserServiceManager;
        private readonly ICommandProcessor m_CommandProcessor;

        internal WorkspaceViewModel(IVciViewModel vciViewModel, IWorkingContext workingContext)
        {
            m_VciViewModel = vciViewModel;

            // The workspace is read from the parent view model, so the parent's Workspace field
            // must be set before this constructor runs.
            m_RootDirectoryPropertyAdapter = new RootDirectoryPropertyAdapter(((IVciViewModelInternal)vciViewModel).Workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter);
            m_CurrentDirectoryPropertyAdapter = new CurrentDirectoryPropertyAdapter(m_RootDirectoryPropertyAdapter);
            m_WorkspaceEnabledPropertyAdapter = new WorkspaceEnabledPropertyAdapter(m_RootDirectoryPropertyAdapter);
            
            m_DefaultClipboardTargetBrowsable = new DefaultClipboardTargetBrowsable(m_CurrentDirectoryPropertyAdapter, m_VciViewModel);

            m_GenericBrowser = workingContext.DlcResolver.Get<IGenericBrowser>("Siemens.Automation.CommonServices.GenericBrowser");
            // The browser is only initialised with the view name here; no view scope is defined on
            // it.
            m_GenericBrowser.InitBrowser("VciProjectView");
            m_FileInfoParserServiceManager = workingContext.DlcResolver.Get<IFileInfoParserServiceManager>();
            m_CommandProcessor = workingContext.DlcResolver.Get<ICommandProcessor>();
        }

        public void Dispose()
        {
            // Each collection is disposed and set to null on its own, so Dispose can run before
            // GetBrowsables or more than once.
            if (m_FilteringBrowsableCollection != null)
            {
                m_FilteringBrowsableCollection.Dispose();
                m_FilteringBrowsableCollection = null;
            }

            if (m_FlatFolderContentBrowsableCollection != null)
            {
                m_FlatFolderContentBrowsableCollection.Dispose();
                m_FlatFolderContentBrowsableCollection = null;
            }
        }

        IBrowsableCollection IWorkspaceViewModel.GetBrowsables()
        {
            // A live filtering collection is reused; once it is null or disposed, both it and the
            // flat folder collection underneath are built again.
            if ((null != m_FilteringBrowsableCollection) && !m_FilteringBrowsableCollection.IsDisposed)
                return m_FilteringBrowsableCollection;

            m_FlatFolderContentBrowsableCollection = new FlatFolderContentBrowsableCollection(m_CurrentDirectoryPropertyAdapter, m_RootDirectoryPropertyAdapter,
                m_VciViewModel, m_FileInfoParserServiceManager);

            // The identity function passes elements through unwrapped, and progress is shown
            // indefinitely rather than after a delay as in the project view.
            m_FilteringBrowsableCollection = new VciFilteringBrowsableCollection(m_FlatFolderContentBrowsableCollection,
                SourceCollectionSynchronization.ProvideChangeNotification, BrowsableCollectionBehavior.ShowProgressIndefinetly,
                browsable => browsable, m_VciViewModel);

            return m_FilteringBrowsableCollection;
        }

        internal void RefreshWorkspaceView()
        {
            // Does nothing before the first GetBrowsables call or after Dispose; otherwise the
            // existing folder collection reloads and the filtering collection over it stays in
            // place.
            if ((null != m_FlatFolderContentBrowsableCollection) && !m_FlatFolderContentBrowsableCollection.IsDisposed)
                m_FlatFolderContentBrowsableCollection.ReloadCollection();
        }

        IPropertyAdapter IWorkspaceViewModel.GetWorkspacePathPropertyAdapter()
        {
            // Returns the current directory adapter, not the root directory adapter.
            return m_CurrentDirectoryPropertyAdapter;
        }

        public IPropertyAdapter GetWorkspaceEnabledState()
        {
            return m_WorkspaceEnabledPropertyAdapter;
        }

        IGenericBrowser IWorkspaceViewModel.GenericBrowser => m_GenericBrowser;

        IBrowsable IWorkspaceViewModel.DefaultClipboardTarget => m_DefaultClipboardTargetBrowsable;

        IPropertyAdapter IWorkspaceViewModel.VersionControlAddIns
        {
            // Runs the command every time the property is read and builds a new adapter; a returned
            // exception is thrown, and a return value that is not a VciAddIn[] becomes null.
            get
            {
                var ret = new GetVciAddInsCommandData().ExecuteCallerHandlesReturnedException(m_CommandProcessor);
                if (ret.Exception != null)
                {
                    throw ret.Exception;
                }
                return new VciAddInPropertyAdapter(ret.ReturnValue as VciAddIn[], m_VciViewModel);
            }
        }

        VciAddIn IWorkspaceViewModel.ConfiguredVersionControlAddIn
        {
            // Reads and writes go straight to the parent's workspace on every access; this class
            // caches nothing.
            get { return ((IVciViewModelInternal)m_VciViewModel).Workspace.ConfiguredVciAddIn; }
            set { ((IVciViewModelInternal)m_VciViewModel).Workspace.ConfiguredVciAddIn = value; }
        }
    }
}
