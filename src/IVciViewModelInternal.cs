/*
 * Internal services of the view model: workspace, directory watcher, synchronizing invoker,
 * sync-selection and retention handlers, filter combobox adapter, persistence and browsable
 * factory. VciWorkspaceViewFilter casts the public view model to this interface to reach
 * Workspace.
 */
using System.ComponentModel;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    [Private]
    interface IVciViewModelInternal
    {
        IWorkspaceDirectoryWatcher WorkspaceDirectoryWatcher { get; }

        ISynchronizeInvoke SynchronizeInvoke { get; }
        ISyncSelectionHandler SyncSelections { get; }

        IRetentionHandler RetainedBrowsables { get; }

        IWorkspace Workspace { get; }
        IPropertyAdapter FilterComboboxAdapter { get; }
        ICorePersistence CorePersistence { get; }
        
        ProjectBrowsableFactory ProjectBrowsableFactory { get; }
    }
}
