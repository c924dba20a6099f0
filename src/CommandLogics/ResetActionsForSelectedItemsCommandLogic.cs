/*
 * Clears the planned synchronization actions of the selected items. Execute expands each selected
 * object into the leaf browsables below it through the generic browser. It keeps the leaves whose
 * IsEnabledObject property is true and passes that list in one call to the view model's sync
 * selections. The command is always enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.GenericBrowser;
using Siemens.Automation.CommonServices.GenericBrowser.Extensions;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    class ResetActionsForSelectedItemsCommandLogic : CommandLogicBase<ResetActionsForSelectedItemsCommandData>
    {
        public ResetActionsForSelectedItemsCommandLogic(ResetActionsForSelectedItemsCommandData commandData) : base(commandData)
        {

        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException(nameof(commandUiUpdate));
            }

            commandUiUpdate.Enabled = true;
            return true;
        }

        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == ResetActionsForSelectedItemsCommandData.CommandId;
        }

        public override CommandResult Execute()
        {
            // ToList runs the lazy recursive walk once, before any property is read.
            List<IBrowsable> leafBrowsables = CommandData.SelectedObjects.SelectMany(GetLeafBrowsables).ToList();

            var browsablesToSync = new List<IBrowsable>();

            foreach (var browsable in leafBrowsables)
            {
                // A null value counts as not enabled. As a precondition, each leaf must provide a
                // property container with an IsEnabledObject entry, because that indexer result is
                // dereferenced directly.
                var isEnabled = browsable.GetService<IPropertyContainer>()["IsEnabledObject"].PropertyValue;
                if (isEnabled != null && (bool)isEnabled)
                {
                    browsablesToSync.Add(browsable);
                }
            }

            // No call is made when no enabled leaf was found, so an empty selection does nothing
            // and still returns Ok.
            if (browsablesToSync.Count > 0)
            {
                ((IVciViewModelInternal)CommandData.VciViewModel).SyncSelections.ClearAllSyncActions(browsablesToSync);
            }
     

            return new CommandResult(CommandReturnCodes.Ok);
        }

        /// <summary>
        /// Depth-first walk: a leaf is yielded itself, and its children are still visited, so any
        /// children the browser reports for a leaf are yielded too. For a folder A holding leaves B
        /// and C, the sequence is B, C.
        /// </summary>
        private IEnumerable<IBrowsable> GetLeafBrowsables(IBrowsable browsable)
        {
            if (CommandData.GenericBrowser.IsLeaf(browsable))
            {
                yield return browsable;
            }

            IBrowsableCollection children = CommandData.GenericBrowser.GetChildren(browsable, BrowsableCollectionBehavior.Normal);

            foreach (var child in children)
            {
                foreach (var childLeaf in GetLeafBrowsables(child))
                {
                    yield return childLeaf;
                }
            }
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
