using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Basics.Extensions;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding.PropertyAdapter;
using Siemens.Automation.Vci.ViewModel.UI.ProjectView.ClipboardService;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.Browsables
{
    /// <summary>
    /// ProjectBrowsable class
    /// </summary>
    [Private]
    [System.Diagnostics.DebuggerDisplay("ProjectBrowsable({InnerBrowsable})")]
    internal class ProjectBrowsable : VciBrowsableWrapperBase, IObjectScopeProvider, IReplaceCommandObject, IProjectBrowsableInternal
    {
        private const string s_InternalCoreSortAdapterName = "PlcLanguages.BlockLogic.Block.IGeneralBlockSourceData.BlockType";

        private readonly IVciViewModel m_VciViewModel;
        private readonly IWorkspaceStorageQueryHelper m_StorageQueryHelper;
        private readonly Func<IBrowsable, IVciSupportProvider> m_getSupportProviderForBrowsableFunc;

        private IPropertyAdapter m_StatusPropertyAdapter;
        private IPropertyAdapter m_WorkspacePathAdapter;
        private IPropertyAdapter m_WorkspaceFilePropertyAdapter;
        private IPropertyAdapter m_SyncActionPropertyAdapter;
        private IPropertyAdapter m_WorkspaceLatestHistoryPropertyAdapter;
        private IPropertyAdapter m_WorkspaceFileHashPropertyAdapter;
        private IPropertyAdapter m_MonitoringPropertyAdapter;
        private IPropertyAdapter m_FullPathAdapter;
        private IPropertyAdapter m_EnabledObjectPropertyAdapter;
        private IPropertyAdapter m_LinkableObjectPropertyAdapter;

        /// <summary>
        /// Throws if the inner object does not provide a core object.
        /// </summary>
        internal Guid Guid => InnerBrowsable.AccessService<ICoreObject>().Guid;

        /// <summary>
        /// Returns null when the inner object has no property container.
        /// </summary>
        internal string Name => InnerBrowsable.GetService<IPropertyContainer>()?[s_InternalCoreSortAdapterName].PropertyValue as string;

        /// <summary>
        /// Null means the object has no workspace file, which the project view filter treats as
        /// unlinked.
        /// </summary>
        internal ISafeFileInfo WorkspaceFilePath => GetFullPathAdapter()?.PropertyValue as ISafeFileInfo;

        /// <remarks>
        /// <paramref name="getSupportProviderForBrowsableFunc"/> is a reusable delegate object to prevent expensive reflection-based delegate creation.
        /// </remarks>
        internal ProjectBrowsable(IBrowsable clientBrowsable, IVciViewModel vciViewModel, IWorkspaceStorageQueryHelper storageQueryHelper, Func<IBrowsable, IVciSupportProvider> getSupportProviderForBrowsableFunc)
            : base(clientBrowsable)
        {
            m_VciViewModel = vciViewModel;
            m_StorageQueryHelper = storageQueryHelper;
            m_getSupportProviderForBrowsableFunc = getSupportProviderForBrowsableFunc;
        }

        internal override IBrowsableTypeInfo OnGetBrowsableType()
        {
            return InnerBrowsable.GetBrowsableType();
        }

        /// <summary>
        /// Adapters are created lazily and cached; the enabled-object adapter is added only when a
        /// support provider exists.
        /// </summary>
        protected override IEnumerable<IPropertyAdapter> GetAdditionalPropertyAdapters()
        {
            yield return GetWorkspaceLatestHistoryPropertyAdapter();
            yield return GetWorkspaceFileHashPropertyAdapter();
            yield return GetMonitoringPropertyAdapter();
            yield return GetFullPathAdapter();
            yield return GetStatusPropertyAdapter();
            yield return GetWorkspacePathPropertyAdapter();
            yield return GetWorkspaceFilePropertyAdapter();
            yield return GetSyncActionPropertyAdapter();
            yield return GetLinkableObjectPropertyAdapter();
            if (GetEnabledObjectPropertyAdapter() is not null)
            {
                yield return GetEnabledObjectPropertyAdapter();
            }
        }

        private IVciSupportProvider GetSupportProviderForBrowsable(IBrowsable browsable)
        {
            return m_getSupportProviderForBrowsableFunc.Invoke(browsable);
        }

        internal override object OnGetService(Type serviceType)
        {
            if (serviceType == typeof(IClipboardTarget))
            {
                return new ProjectClipboardTarget(this);
            }

            if (serviceType == typeof(IClipboardSource))
            {
                return new ProjectClipboardSource(this);
            }

            if (serviceType == typeof(IClipboardFormattable))
            {
                return new ProjectClipboardFormattable(this);
            }

            if (serviceType == typeof(IObjectScopeProvider))
            {
                return this;
            }

            if (serviceType == typeof(IReplaceCommandObject))
            {
                return this;
            }

            if (serviceType == typeof(IVciViewModel))
            {
                return m_VciViewModel;
            }

            return null;
        }

        /// <summary>
        /// Gets the sync status property adapter.
        /// </summary>
        /// <returns>
        /// Returns the sync status property adapter.
        /// </returns>
        public IPropertyAdapter GetStatusPropertyAdapter()
        {
            // Objects whose support provider offers export get a per-object status; all others get
            // a status aggregated from their children.
            return m_StatusPropertyAdapter ?? (m_StatusPropertyAdapter = IsExportableObject()
               ? (IPropertyAdapter)new StatusPropertyAdapter(this, (IVciViewModelInternal)m_VciViewModel, GetWorkspaceFileHashPropertyAdapter(),
                   GetWorkspaceLatestHistoryPropertyAdapter(), GetSupportProviderForBrowsable(InnerBrowsable))
               : new AggregatedStatusPropertyAdapter(this, m_VciViewModel));
        }

        /// <summary>
        /// Gets the Path where the file resides in the current Workspace
        /// </summary>
        /// <returns>
        /// Returns Workspace Object's Workspace Path.
        /// </returns>
        public IPropertyAdapter GetWorkspacePathPropertyAdapter()
        {
            return m_WorkspacePathAdapter ?? (m_WorkspacePathAdapter = new WorkspacePathPropertyAdapter(
                this,
                (IVciViewModelInternal)m_VciViewModel,
                GetMonitoringPropertyAdapter(), GetSupportProviderForBrowsable(InnerBrowsable),
                m_StorageQueryHelper, GetEnabledObjectPropertyAdapter()));
        }

        /// <summary>
        /// Gets the Workspace filen name property adapter.
        /// </summary>
        /// <returns>
        /// Returns the Workspace file name property adapter.
        /// </returns>
        public IPropertyAdapter GetWorkspaceFilePropertyAdapter()
        {
            return m_WorkspaceFilePropertyAdapter ?? (m_WorkspaceFilePropertyAdapter = new WorkspaceFilePropertyAdapter(this,
                (IVciViewModelInternal)m_VciViewModel,
                GetMonitoringPropertyAdapter(), GetSupportProviderForBrowsable(InnerBrowsable),
                m_StorageQueryHelper));
        }

        /// <summary>
        /// Gets the sync action property adapter.
        /// </summary>
        /// <returns>
        /// Returns the sync status property adapter.
        /// </returns>
        public IPropertyAdapter GetSyncActionPropertyAdapter()
        {
            // The action is displayed only when the status adapter is the per-object kind, not the
            // aggregated one.
            return m_SyncActionPropertyAdapter ?? (m_SyncActionPropertyAdapter =
                new SyncActionPropertyAdapter(this, GetStatusPropertyAdapter(),
                GetEnabledObjectPropertyAdapter(),
                (IVciViewModelInternal)m_VciViewModel, ShouldDisplayAction()));
        }

        /// <summary>
        /// Gets the LatestHistoryProperty value.
        /// </summary>
        /// <returns>
        /// Returns the Workspace latest history property adapter.
        /// </returns>
        public IPropertyAdapter GetWorkspaceLatestHistoryPropertyAdapter()
        {
            return m_WorkspaceLatestHistoryPropertyAdapter ?? (m_WorkspaceLatestHistoryPropertyAdapter = new WorkspaceLatestHistoryPropertyAdapter(this, (IVciViewModelInternal)m_VciViewModel));
        }

        /// <summary>
        /// Gets the Workspace file hash property adapter.
        /// </summary>
        /// <returns>
        /// Returns the Workspace file hash value property adapter.
        /// </returns>
        public IPropertyAdapter GetWorkspaceFileHashPropertyAdapter()
        {
            return m_WorkspaceFileHashPropertyAdapter ?? (m_WorkspaceFileHashPropertyAdapter = new WorkspaceFileHashPropertyAdapter(
                this, GetMonitoringPropertyAdapter()));
        }

        /// <summary>
        /// Gets the Workspace file monitoring property adapter.
        /// </summary>
        /// <returns>
        /// Returns the Workspace file monitoring property adapter.
        /// </returns>
        public IPropertyAdapter GetMonitoringPropertyAdapter()
        {
            return m_MonitoringPropertyAdapter ?? (m_MonitoringPropertyAdapter = new WorkspaceFileMonitoringPropertyAdapter(
                GetFullPathAdapter(), m_VciViewModel));
        }

        /// <summary>
        /// Gets the full workspace path adpater.
        /// </summary>
        /// <returns>
        /// Returns the full workspace path adpater.
        /// </returns>
        public IPropertyAdapter GetFullPathAdapter()
        {
            return m_FullPathAdapter ?? (m_FullPathAdapter = new WorkspaceFullPathAdapter(this, (IVciViewModelInternal)m_VciViewModel));
        }

        /// <summary>
        /// Gets the enabled object property adapter.
        /// </summary>
        /// <returns>
        /// Returns the enabled object property adapter, or null if no support provider is available.
        /// </returns>
        public IPropertyAdapter GetEnabledObjectPropertyAdapter()
        {
            if (m_EnabledObjectPropertyAdapter is not null)
            {
                return m_EnabledObjectPropertyAdapter;
            }

            // Without a support provider nothing is cached, so later calls ask the provider lookup
            // again.
            var supportProvider = GetSupportProviderForBrowsable(InnerBrowsable);

            if (supportProvider is null)
            {
                return null;
            }

            m_EnabledObjectPropertyAdapter = supportProvider.GetEnabledObjectSupport().GetEnabledObjectPropertyAdapter();

            return m_EnabledObjectPropertyAdapter;
        }

        /// <summary>
        /// Gets the Linkable property adapter.
        /// </summary>
        /// <returns>
        /// The Linkable property adapter.
        /// </returns>
        public IPropertyAdapter GetLinkableObjectPropertyAdapter()
        {
            return m_LinkableObjectPropertyAdapter ?? (m_LinkableObjectPropertyAdapter = new LinkableObjectPropertyAdapter(
                       this, GetSupportProviderForBrowsable(InnerBrowsable)));
        }

        #region IClipboardScopeProvider Members

        bool IObjectScopeProvider.IsScopeRoot => false;

        ObjectScope IObjectScopeProvider.Scope
        {
            get
            {
                // The scope is keyed by the workspace's Guid, so all objects of one workspace
                // share a clipboard scope.
                var workspaceGuid = ((IVciViewModelInternal)m_VciViewModel).Workspace.AccessService<ICoreObject>().Guid;
                // The scope name is an identifier, not display text.
                return new ObjectScope("Workspace", workspaceGuid.ToString()); // Never localize
            }
        }

        ObjectScopePath IObjectScopeProvider.ScopePath
        {
            get
            {
                // The path is the workspace's own scope path with this object's workspace scope
                // appended.
                var workspace = ((IVciViewModelInternal)m_VciViewModel).Workspace;
                var scopePath = new ObjectScopePath(workspace.AccessService<ICoreObject>().AccessService<IObjectScopeProvider>().ScopePath);
                scopePath.Add(((IObjectScopeProvider)this).Scope);
                return scopePath;
            }
        }

        #endregion IClipboardScopeProvider

        /// <summary>
        /// Determines whether exportable object or not
        /// </summary>
        /// <returns>true or false</returns>
        private bool IsExportableObject()
        {
            return GetSupportProviderForBrowsable(InnerBrowsable) is {} && GetSupportProviderForBrowsable(InnerBrowsable).GetExportSupport() is {};
        }

        /// <summary>
        /// Determines whether one should display a action in the action context dialog
        /// </summary>
        /// <returns>true or false</returns>
        private bool ShouldDisplayAction()
        {
            return GetStatusPropertyAdapter() is StatusPropertyAdapter;
        }

        /// <summary>
        /// Return the instance of the ProjectBrowsable instead of the encapsulated inner browsable to the command.
        /// </summary>
        /// <param name="originalCommandObject">The original command object.</param>
        /// <param name="commandId">The command id.</param>
        /// <param name="arguments">The command arguments.</param>
        /// <returns>The either the original command object (from the encapsulated browsable) if the command is from the framework
        /// or the instance of the ProjectBrowsable if the command is from the VCI application.
        /// </returns>
        public object ReplaceCommandObject(object originalCommandObject, string commandId, NameObjectCollection arguments)
        {
            if (commandId is null)
            {
                return originalCommandObject;
            }

            // Commands not belonging to the version-control add-in, and add-in context menu
            // commands, receive the inner object so other components see the object type they
            // expect.
            if ((!commandId.Contains("Application.Vci") && !commandId.Contains("ViewModel.Vci") && !commandId.Contains("Workflow.Vci"))
                    || commandId.Contains("Openness.AddIn.ContextMenu"))
            {
                IReplaceCommandObject replaceCommandObject = InnerBrowsable.AccessService<IReplaceCommandObject>();
                // Without a replacement service on the inner object, the core object of the
                // original command object is passed on.
                return replaceCommandObject != null ? replaceCommandObject.ReplaceCommandObject(InnerBrowsable, commandId, arguments) : originalCommandObject.AccessService<ICoreObject>();
            }

            return originalCommandObject;
        }

        /// <summary>
        /// Invalidates the cache and notifies listeners.
        /// </summary>
        internal void InvalidateCacheAndNotifyListeners()
        {
            // Aggregated status adapters keep no cache here, so only the per-object kind is
            // refreshed.
            if (m_StatusPropertyAdapter is StatusPropertyAdapter)
            {
                ((StatusPropertyAdapter)m_StatusPropertyAdapter).InvalidateCacheAndNotifyListeners();
            }
        }
    }
}
