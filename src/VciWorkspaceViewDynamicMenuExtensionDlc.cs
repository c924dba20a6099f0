/*
 * Builds the dynamic context menu for the workspace view by merging the local feature instances
 * with the features of the configured version-control add-in. Only add-in features that have at
 * least one menu item are kept. The view model, and with it the configured add-in, is taken from
 * the first command object. If the add-in manager has not finished preloading in time, one
 * always-disabled placeholder item is added instead of the merged menu.
 */
using System;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.FrameApplication.Menu;
using Siemens.Automation.Vci.Openness.AddIn;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Openness.AddIn.ContextMenu;
using Siemens.Automation.Openness.AddIn.Feature;
using Siemens.Automation.Openness.AddIn.Service;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    /// <summary>
    /// Called at run time to perform dynamic changes to menus
    /// </summary>
    internal sealed class VciWorkspaceViewDynamicMenuExtensionDlc : IDynamicMenuExtension
    {
        /// <summary>
        /// The source of the feature factory, and the object whose preload state decides whether
        /// the real menu is drawn.
        /// </summary>
        private readonly IAddInManager m_AddInManager ;

        #region Public and internal methods ##############################################################

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="addInManager"></param>
        internal VciWorkspaceViewDynamicMenuExtensionDlc(IAddInManager addInManager)
        {
            m_AddInManager = addInManager ?? throw new ArgumentNullException(nameof(addInManager)) ;
        }

        #endregion

        #region IDynamicMenuExtension Implementation #####################################################

        void IDynamicMenuExtension.InitializeDynamicMenus(IDynamicGroupMenuItemStructure parentMenuStructure)
        {
            if (parentMenuStructure == null)
            {
                throw new ArgumentNullException(nameof(parentMenuStructure)) ;
            }

            var featureInstanceManagerFactory = m_AddInManager.GetService<IFeatureInstanceManagerFactory>() ;
            // A missing factory, or a missing local or add-in instance list, ends the build
            // without adding any menu items.
            if (featureInstanceManagerFactory == null)
            {
                return;
            }

            //get the local context menus
            var localContextMenus = featureInstanceManagerFactory.CreateInstance<VciFeatureInstanceData>();
            if (localContextMenus == null)
            {
                return;
            }

            //get the addin context menus
            var addInContextMenus  = featureInstanceManagerFactory.CreateInstance<VciRepositoryAddIn>();
            if (addInContextMenus == null)
            {
                return;
            }

            // The first command object must be a browsable that offers the VCI view model; First
            // throws when there are no command objects, and Cast throws if the first one is not an
            // IBrowsable.
            var vciViewModel = parentMenuStructure.CommandObjects.Cast<IBrowsable>().First().AccessService<IVciViewModel>() ;

            // Only add-in features whose identifier equals that of the add-in configured in the
            // workspace view model are kept.
            var vciRepositoryAddInFeatures = addInContextMenus
                .Where(fi => fi.Identifier == vciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn.Identifier)
                .ToList();

            // The local instances start the merged list, so they come before any add-in features.
            var mergedFeatureInstances = localContextMenus.Cast<IFeatureInstance<ContextMenuAddIn>>().ToList();

            foreach (var featureInstance in vciRepositoryAddInFeatures.Cast<IFeatureInstance<ContextMenuAddIn>>().ToList())
            {
                // Add-in features without items are left out, so they add nothing to the menu.
                if (featureInstance.Data.Items.Any())
                {
                    mergedFeatureInstances.Add(featureInstance);
                }
            }

            // While preloading is unfinished, the disabled placeholder replaces the whole merged
            // menu.
            if (!m_AddInManager.WaitOnPreLoad(5))
            {
                parentMenuStructure.AddDynamicCommandMenuItem(new DynamicCommandMenuItemParams("Openness.AddIn.ContextMenu.AlwaysDisabled", new MultiLanguageString("LoadingAddins", typeof(VciWorkspaceViewDynamicMenuExtensionDlc))));
                return;
            }

            ContextMenuAddInDraw.Draw(parentMenuStructure, mergedFeatureInstances, false);
        }
        #endregion
    }
}
