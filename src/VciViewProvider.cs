/*
 * Acts as the loadable entry point for VCI view models. PostAttach resolves the workspace storage
 * query helper and loads the client providers once, and each CreateViewModel call then builds a
 * new VciViewModel that shares both.
 */
using System.Linq;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.Util.BusinessLogic;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Extensions;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    [PrivateAttribute]
    internal class VciViewProvider : BusinessLogicDlcBase, IVciViewProvider
    {
        private IWorkspaceStorageQueryHelper m_StorageQueryHelper;
        private IVciClientProvider[] m_VciClientProviders;

        public override void PostAttach()
        {
            base.PostAttach();

            m_StorageQueryHelper = WorkingContext.DlcResolver.Get<IWorkspaceStorageQueryHelper>("Siemens.Automation.Vci.Storage.BL.BusinessLogic.WorkspaceStorageQueryHelper");

            var clientFilter = new DlcLoadFilter
            {
                InterfaceIds = new[] { typeof(IVciClientProvider).FullName }
            };

            // Loads the components registered for the IVciClientProvider interface name; OfType
            // keeps only those that implement it, so the array can be empty but holds no other
            // types.
            var clientProviders = WorkingContext.DlcManager.Load(clientFilter);
            m_VciClientProviders = clientProviders.OfType<IVciClientProvider>().ToArray();
        }

        /// <summary>
        /// Relies on PostAttach having run first. Before that both fields are null, and a null
        /// provider array makes the foreach in ProjectViewModel throw NullReferenceException.
        /// </summary>
        public IVciViewModel CreateViewModel(ICoreObject workspaceCoreObject)
        {
            return new VciViewModel(m_VciClientProviders, WorkingContext, m_StorageQueryHelper, workspaceCoreObject);
        }
    }
}
