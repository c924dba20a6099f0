/*
 * Drives the project-view filter combo box. On the first UI update for a data object,
 * OnUpdateCommandUi wraps the view model's FilterComboboxAdapter in a property container and
 * subscribes to its changes. Execute does nothing, because filtering is triggered by the adapter
 * event. When the user picks a value, the retained-browsable flags are reset. A
 * VciProjectViewFilter for the chosen FilterMode is then applied to the project view's inner
 * browsable collection.
 */
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.FrameApplication;
using Siemens.Automation.FrameApplication.DataBinding;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    class FilterCommandLogic : Util.CommandHandling.CommandLogicBase<FilterCommandData>
    {
        /// <summary>
        /// Captured once at construction. It serves both as the source of the combo adapter and as
        /// the target of the flag reset.
        /// </summary>
        private readonly IVciViewModelInternal m_VciViewModelInternal;

        public FilterCommandLogic(FilterCommandData commandData) : base(commandData)
        {
            m_VciViewModelInternal = (IVciViewModelInternal)CommandData.VciViewModel;
        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException("commandUiUpdate");
            }

            ICommandUIUpdateData data = commandUiUpdate as ICommandUIUpdateData;
            // Initialization runs only while no property container is attached, so later UI
            // updates on the same data object do not add a second container or handler.
            if (data?.PropertyContainer == null)
            {
                InitializeTypesFilterPropertyAdapter(data);
            }
            commandUiUpdate.Enabled = true;
            return true;
        }

        internal static bool IsResponsible(Automation.CommonServices.ICommand command)
        {
            return command.CommandID == FilterCommandData.CommandId;
        }

        /// <summary>
        /// Nothing to do here: the filter is applied from OnFilterSelectionChanged when the combo
        /// value changes.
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
            // The adapter comes from the view model rather than being created here, unlike the
            // workspace-view filter, which builds its own.
            IPropertyAdapter propertyAdapter = m_VciViewModelInternal.FilterComboboxAdapter;
            uiData.PropertyContainer = new PropertyContainerBase(new[] { propertyAdapter });
            uiData.PropertyName = propertyAdapter.PropertyName;
            propertyAdapter.PropertyChanged += OnFilterSelectionChanged;
        }

        /// <summary>
        /// Only reacts to a mode picked by the user, so other change notifications do not
        /// re-filter the view.
        /// </summary>
        private void OnFilterSelectionChanged(object sender, PropertyAdapterUpdateEventArgs e)
        {
            if (e.PropertyChangedReason != PropertyChangedReason.PropertyValue)
                return;
            // Flags are reset before the new filter is applied.
            m_VciViewModelInternal.RetainedBrowsables.ResetAllFlags();
            // Casts assume the project view model and its browsable collection are the VCI
            // implementations.
            UI.DataBinding.Browsables.ProjectBrowsableCollectionWrapper browsableCollectionWrapper = (UI.DataBinding.Browsables.ProjectBrowsableCollectionWrapper)((IProjectViewModelInternal)CommandData.VciViewModel.ProjectViewModel).GetBrowsables();

            // The adapter's current value is read as the FilterMode chosen in the combo box.
            VciProjectViewFilter viewFilter = new VciProjectViewFilter((FilterMode)((IPropertyAdapter)sender).PropertyValue);

            ((VciBrowsableCollectionContainer)browsableCollectionWrapper.InnerCollection).ApplyVciFilter(viewFilter);
        }
    }
}
