/*
 * Plans an import for the leaves below the current selection. Unlike the generic set-actions
 * command, the action does not come from the command data but is fixed to SyncAction.Import. The
 * leaf sequence is built by the same recursive walk over the generic browser and handed to
 * SyncActionSetter with false as the last argument. The command is always enabled.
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
    class SetImportActionCommandLogic : CommandLogicBase<SetImportActionCommandData>
    {
        public SetImportActionCommandLogic(SetImportActionCommandData commandData) : base(commandData)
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
            return command.CommandID == SetImportActionCommandData.CommandId;
        }

        /// <summary>
        /// Plans an import for every enabled leaf below the selection that has a status.
        /// </summary>
        public override CommandResult Execute()
        {
            // SetExportActionCommandLogic differs from this call only in passing Export, and false
            // matches the generic set-actions command.
            SyncActionSetter.SetAction(CommandData.VciViewModel, CommandData.SelectedObjects.SelectMany(GetLeafBrowsables), DataBinding.SyncAction.Import, false);
            return new CommandResult(CommandReturnCodes.Ok);
        }

        /// <summary>
        /// The walk is depth-first and lazy: a leaf is yielded, its children from GetChildren are
        /// still recursed into, and nothing is cached between enumerations.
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
