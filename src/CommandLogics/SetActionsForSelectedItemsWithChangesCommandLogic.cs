/*
 * Plans the sync action carried by the command data for the leaves below the selection, with the
 * last SyncActionSetter argument set to true. Apart from that flag it follows the same path as
 * SetActionsForSelectedItemsCommandLogic. That path is an always-enabled UI update, a depth-first
 * leaf walk through the generic browser, and one SetAction call with the view model and the
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.GenericBrowser;
using Siemens.Automation.CommonServices.GenericBrowser.Extensions;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    class SetActionsForSelectedItemsWithChangesCommandLogic : CommandLogicBase<SetActionsForSelectedItemsWithChangesCommandData>
    {
        public SetActionsForSelectedItemsWithChangesCommandLogic(SetActionsForSelectedItemsWithChangesCommandData commandData) : base(commandData)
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
            return command.CommandID == SetActionsForSelectedItemsWithChangesCommandData.CommandId;
        }

        /// <summary>
        /// Plans the command's action for every enabled leaf below the selection whose status is not
        /// in sync.
        /// </summary>
        public override CommandResult Execute()
        {
            // Passing true is the only difference from SetActionsForSelectedItemsCommandLogic,
            // which passes false for the same lazy leaf sequence.
            SyncActionSetter.SetAction(CommandData.VciViewModel, CommandData.SelectedObjects.SelectMany(GetLeafBrowsables), CommandData.SyncAction, true);
            return new CommandResult(CommandReturnCodes.Ok);
        }

        /// <summary>
        /// A leaf is yielded first, and its children are then walked as well. The sequence is lazy,
        /// so each enumeration queries the browser again.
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
