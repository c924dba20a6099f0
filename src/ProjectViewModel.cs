/*
 * Builds the project-side view model: a root browsable made through the parent's
 * ProjectBrowsableFactory, and a generic browser that wraps a leaf-driven browser over the
 * persisted project root and a container of browsable collections gathered from the client
 * providers. The container is built lazily by GetBrowsableCollectionContainer and rebuilt whenever
 * it is null or reports IsDisposed, so a request after Dispose yields a fresh one. GetBrowsables
 * hands out one cached wrapper around that container. PreRefresh and PostRefresh only pass refresh
 * phases on to Refreshed subscribers.
 */
using System;
using System.Linq;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.ProjectRefresh;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.GenericBrowser.LeafBrowsing;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    [PrivateAttribute]
    internal class ProjectViewModel : IProjectViewModel, IProjectViewModelInternal
    {
        /// <summary>
        /// Each provider in this array adds two collections to the container, its exportable
        /// objects and its import targets.
        /// </summary>
        private readonly IVciClientProvider[] m_VciClientProvider;
        private readonly IVciViewModel m_VciViewModel;
        /// <summary>
        /// Null until first built and again after Dispose; GetBrowsableCollectionContainer
        /// recreates it in either case or when it reports IsDisposed.
        /// </summary>
        private VciBrowsableCollectionContainer m_VciBrowsableCollectionContainer;
        /// <summary>
        /// Created on the first GetBrowsables call and kept for the rest of the object's life.
        /// </summary>
        private ProjectBrowsableCollectionWrapper m_ProjectBrowsableCollectionWrapper;
        private readonly IBrowsable m_RootBrowsable;
        private readonly IGenericBrowser m_GenericBrowser;
        private readonly IWorkspaceStorageQueryHelper m_StorageQueryHelper;

        internal ProjectViewModel(IVciClientProvider[] vciClientProvider, IVciViewModel vciViewModel, IWorkingContext workingContext, 
            IWorkspaceStorageQueryHelper storageQueryHelper)
        {
            m_VciClientProvider = vciClientProvider;
            m_VciViewModel = vciViewModel;
            m_StorageQueryHelper = storageQueryHelper;

            // The project root object is looked up under the key "Project" in the core persistence
            // root objects, and its IBrowsable service serves both as the source for the root
            // browsable and as the browser's starting point.
            ICorePersistence corePersistence = workingContext.DlcResolver.Get<ICorePersistence>("Siemens.Automation.ObjectFrame.CorePersistence");
            var projectAccess = corePersistence.RootObjects["Project"];
            var projectBrowsable = ServiceProviderHelper.AccessService<IBrowsable>(projectAccess);

            // The factory belongs to the parent view model, so the parent must have created it
            // before this constructor runs.
            m_RootBrowsable = ((IVciViewModelInternal)vciViewModel).ProjectBrowsableFactory.GetProjectBrowsable(projectBrowsable, m_VciViewModel, m_StorageQueryHelper);

            IGenericBrowser service = workingContext.DlcResolver.Get<IGenericBrowser>("Siemens.Automation.CommonServices.GenericBrowser");
            service.InitBrowser("VciProjectView");

            service.DefineViewScope("ProjectNavigatorFullMode");
            // GetBrowsableCollectionContainer runs here, inside the constructor, so the client
            // provider, parent view model and query helper fields must already be assigned above.
            ILeafDrivenGenericBrowser leafDrivenGenericBrowser = LeafDrivenGenericBrowserFactoryAccess.Get(workingContext).CreateLeafDrivenGenericBrowser(service, projectBrowsable, GetBrowsableCollectionContainer());
            m_GenericBrowser = new ProjectGenericBrowserWrapper(leafDrivenGenericBrowser, m_VciViewModel, m_StorageQueryHelper);
        }

        private IBrowsableCollection GetBrowsableCollectionContainer()
        {
            if (m_VciBrowsableCollectionContainer == null || m_VciBrowsableCollectionContainer.IsDisposed)
            {
                m_VciBrowsableCollectionContainer = new VciBrowsableCollectionContainer(BrowsableCollectionBehavior.ShowProgressWithDelay);
                // This wrapper is used only for its InternalWrapElement callback and is not stored
                // in the field that GetBrowsables returns.
                var browsableWrapper = new ProjectBrowsableCollectionWrapper(m_VciBrowsableCollectionContainer, m_VciViewModel, m_StorageQueryHelper);
                
                // the BlCollectionContainer couldn't be used because ViewCollectionsLogic is not able to place the items from different collections in the right way in the ProjectNavigator
                foreach (var client in m_VciClientProvider)
                {
                    // Exportable objects are filtered and each element is wrapped by the callback,
                    // while import targets are added as they come. With two providers the
                    // container holds four collections in provider order, each exportable
                    // collection before its import target collection.
                    var vciCollection = new VciFilteringBrowsableCollection(client.GetExportableObjects(),
                        SourceCollectionSynchronization.ProvideChangeNotification, BrowsableCollectionBehavior.ShowProgressWithDelay, browsableWrapper.InternalWrapElement, m_VciViewModel);

                    m_VciBrowsableCollectionContainer.AddCollection(vciCollection);
                    m_VciBrowsableCollectionContainer.AddCollection(client.GetImportTargetObjects());
                }
            }
            return m_VciBrowsableCollectionContainer;
        }

        public IBrowsable RootBrowsable => m_RootBrowsable;

        public IGenericBrowser GenericBrowser => m_GenericBrowser;

        public void Dispose()
        {
            // Setting the field to null lets a later GetBrowsableCollectionContainer call build a
            // new container.
            m_VciBrowsableCollectionContainer.Dispose();
            m_VciBrowsableCollectionContainer = null;
        }

        IBrowsableCollection IProjectViewModelInternal.GetBrowsables()
        {
            // The first call also builds the container if needed; later calls return the same
            // wrapper instance.
            return m_ProjectBrowsableCollectionWrapper ?? (m_ProjectBrowsableCollectionWrapper =
                new ProjectBrowsableCollectionWrapper(GetBrowsableCollectionContainer(), m_VciViewModel, m_StorageQueryHelper));
        }

        /// <summary>
        /// Raised by PreRefresh and PostRefresh with the matching RefreshEventType; with no
        /// subscribers the null-conditional invoke does nothing.
        /// </summary>
        public event Action<object, ProjectRefreshEventArgs> Refreshed;

        #region Implementation Of IProjectViewModelInternal

        public void PreRefresh()
        {
            var args = new ProjectRefreshEventArgs(RefreshEventType.PreRefresh);
            Refreshed?.Invoke(this, args);
        }

        public void PostRefresh()
        {
            var args = new ProjectRefreshEventArgs(RefreshEventType.PostRefresh);
            Refreshed?.Invoke(this, args);
        }

        #endregion
    }
}
