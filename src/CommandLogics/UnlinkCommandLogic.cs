/*
 * Removes workspace links from the selected items and their descendants, where a link is a
 * non-empty string in the WorkspacePath property of a browsable's property container. The UI
 * update enables the command when the recursive check finds any such value. Execute clears the
 * path on each linked node it reaches. It then retains the source browsables in the view model,
 * and the refresh command's UI update looks at that retained set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using System.Linq.Expressions;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Basics.Extensions;
using Siemens.Automation.CommonServices.GenericBrowser;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    [Private]
    class UnlinkCommandLogic : CommandLogicBase<UnlinkCommandData>
    {
        public UnlinkCommandLogic(UnlinkCommandData commandData) : base(commandData)
        {

        }
        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException(nameof(commandUiUpdate));
            }

            // Every element added is true, so Any works purely as a test for whether a link was
            // found.
            List<bool> availabilities = new List<bool>();
            foreach (var browsable in CommandData.SourceBrowsables)
            {
                // ToList drains each walk fully, so the whole subtree of every source is visited
                // even after the first link is found.
                availabilities.AddRange(CheckForBrowsableWorkspacePath(browsable).ToList());
            }

            if (availabilities.Any())
            {
                commandUiUpdate.Enabled = true;
                return true;
            }

            commandUiUpdate.Enabled = false;
            return true;
        }

        private IEnumerable<bool> CheckForBrowsableWorkspacePath(IBrowsable browsable)
        {
            // A missing property, a non-string value and an empty string all count as unlinked,
            // because the null-conditional and the as-cast turn them into null or empty.
            if (!((browsable.AccessService<IPropertyContainer>()["WorkspacePath"]?.PropertyValue as string).IsNullOrEmpty()))
            {
                yield return true;
            }

            IBrowsableCollection children = CommandData.GenericBrowser.GetChildren(browsable, BrowsableCollectionBehavior.Normal);

            foreach (var childBrowsable in children)
            {
                if (!((browsable.AccessService<IPropertyContainer>()["WorkspacePath"]?.PropertyValue as string).IsNullOrEmpty()))
                {
                    yield return true;
                }

                foreach (var availability in CheckForBrowsableWorkspacePath(childBrowsable))
                {
                    yield return availability;
                }
            }
        }


        public override CommandResult Execute()
        {
            foreach (var browsable in CommandData.SourceBrowsables)
            {
                UnlinkAllBrowsables(browsable);
            }

            ((IVciViewModelInternal)CommandData.VciViewModel).RetainedBrowsables.Retain(CommandData.SourceBrowsables);


            return new CommandResult(CommandReturnCodes.Ok);
        }

        private void UnlinkAllBrowsables(IBrowsable browsable)
        {
            var property = browsable.AccessService<IPropertyContainer>()["WorkspacePath"];

            // Clearing stops at the first linked node on each path, and its children are not
            // visited. Links nested below a linked item therefore keep their paths.
            if (!((property?.PropertyValue as string).IsNullOrEmpty()))
            {
                // The empty string reads as unlinked in every IsNullOrEmpty check of this class.
                property.PropertyValue = "";
                return;
            }

            IBrowsableCollection children = CommandData.GenericBrowser.GetChildren(browsable, BrowsableCollectionBehavior.Normal);

            foreach (var childBrowsable in children)
            {
                UnlinkAllBrowsables(childBrowsable);
            }
        }


        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == UnlinkCommandData.CommandId;
        }



        public override MultiLanguageString GetDescription()
        {
	        return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
