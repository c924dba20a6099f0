/*
 * Drives the workspace-view filter combo box. On the first UI update for a data object, a new
 * FilterComboboxPropertyAdapter starting at ShowAllObjects is created, placed in a property
 * container and subscribed to. Every change it raises builds a VciWorkspaceViewFilter for the
 * selected FilterMode and applies it to the workspace view's browsables. Execute does nothing.
 */
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.FrameApplication;
using Siemens.Automation.FrameApplication.DataBinding;
using Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    class FilterWorkspaceViewCommandLogic : Util.CommandHandling.CommandLogicBase<FilterWorkspaceViewCommandData>
    {
        public FilterWorkspaceViewCommandLogic(FilterWorkspaceViewCommandData commandData) : base(commandData)
        {
        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException("commandUiUpdate");
            }

            // Set up only while no property container is attached, so repeated UI updates reuse
            // the existing adapter and handler.
            if ((commandUiUpdate as ICommandUIUpdateData)?.PropertyContainer == null)
            {
                InitializeTypesFilterPropertyAdapter(commandUiUpdate as ICommandUIUpdateData);
            }

            commandUiUpdate.Enabled = true;
            return true;
        }

        internal static bool IsResponsible(Automation.CommonServices.ICommand command)
        {
            return command.CommandID == FilterWorkspaceViewCommandData.CommandId;
        }

        /// <summary>
        /// Filtering happens in OnFilterSelectionChanged, so running the command does nothing.
        /// </summary>
        public override CommandResult Execute()
        {
            return new CommandResult(CommandReturnCodes.Ok);
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", this.GetType());
        }

        private void InitializeTypesFilterPropertyAdapter(ICommandUIUpdateData uiData)
        {
            // A fresh adapter starts at ShowAllObjects and uses the workspace-view type converter
            // to present the FilterMode values.
            IPropertyAdapter propertyAdapter = new FilterComboboxPropertyAdapter(FilterMode.ShowAllObjects, (IVciViewModelInternal)CommandData.VciViewModel, new DataBinding.DataBinding.TypeConverter.FilterWorkspaceViewTypeConverter());
            uiData.PropertyContainer = new PropertyContainerBase(new[] { propertyAdapter });
            uiData.PropertyName = propertyAdapter.PropertyName;
            propertyAdapter.PropertyChanged += OnFilterSelectionChanged;
        }

        /// <summary>
        /// Unlike the project-view filter, every change notification refilters, whatever its
        /// PropertyChangedReason.
        /// </summary>
        private void OnFilterSelectionChanged(object sender, PropertyAdapterUpdateEventArgs e)
        {
            IBrowsableCollection browsableCollectionWrapper = CommandData.VciViewModel.WorkspaceViewModel.GetBrowsables();

            // The filter takes the view model along with the mode read from the adapter.
            VciWorkspaceViewFilter workspaceViewFilter = new VciWorkspaceViewFilter((FilterMode)((IPropertyAdapter)sender).PropertyValue, CommandData.VciViewModel);
            browsableCollectionWrapper.ApplyFilter(workspaceViewFilter);
        }
    }
}
