/*
 * Runs the compile command on the browsables selected in the command data. For both the UI update
 * and execution, each source browsable is expanded into its leaf browsables through the generic
 * browser. The leaves are then handed to the workflow compile command data, which does the work
 * with the command processor. The UI update passes every leaf. Execution passes only leaves whose
 * export support reports them inconsistent, and it drops leaves that have no support provider or
 * no export support.
 */
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.ComponentContracts;
using WorkflowCompileCommandData = Siemens.Automation.Vci.Workflow.BL.CommandData.CompileCommandData;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    [Private]
    class CompileCommandLogic : CommandLogicBase<CompileCommandData>
    {
        /// <summary>
        /// Kept from construction and passed to each workflow call, for both the UI update and
        /// execution.
        /// </summary>
        private readonly ICommandProcessor m_CommandProcessor;

        #region constructor(s)
        public CompileCommandLogic(CompileCommandData commandData, ICommandProcessor commandProcessor)
            : base(commandData)
        {
            m_CommandProcessor = commandProcessor;
        }
        #endregion

        #region internal /static member
        /// <summary>
        /// Matches on the command ID alone; no other part of the command is inspected.
        /// </summary>
        internal static bool IsResponsible(ICommand command)
        {
            return (command.CommandID == CompileCommandData.CommandId);
        }
        #endregion

        #region protected member
        /// <summary>
        /// The UI state is judged over every leaf, consistent or not, rather than over the
        /// inconsistent subset that Execute sends. A container with two leaf children adds two
        /// entries; an empty container adds none.
        /// </summary>
        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new System.ArgumentNullException("commandUiUpdate");
            }

            List<IBrowsable> allLeafBrowsables = new List<IBrowsable>();
            foreach (var browsable in CommandData.SourceBrowsables)
            {
                allLeafBrowsables.AddRange(GetLeafBrowsables(browsable));
            }

            return new WorkflowCompileCommandData(allLeafBrowsables.ToArray()).UpdateUI(m_CommandProcessor, commandUiUpdate);
        }
        #endregion

        #region public member
        public override CommandResult Execute()
        {
            // ToArray runs the lazy consistency scan to the end, including every support provider
            // lookup, before the workflow command data is built.
            var inconsistentItems = GetAllInconsistentItems(CommandData.SourceBrowsables).ToArray();
            return new WorkflowCompileCommandData(inconsistentItems).ExecuteCallerHandlesReturnedException(m_CommandProcessor);
        }
        #endregion

        #region private member
        /// <summary>
        /// Return an IEnumerable<IBrowsable> for all the inconsistent items in sourceObjects.
        /// If a source object is not a leaf (is a container), then all its children will be considered as well.
        /// </summary>
        private IEnumerable<IBrowsable> GetAllInconsistentItems(IEnumerable<IBrowsable> sourceObjects)
        {
            foreach (var browsable in sourceObjects)
            {
                // Try to get all leaf browsables. This sould get a list of one browsable if this browsable itself is a leaf.
                var browsableLeaves = GetLeafBrowsables(browsable);

                // Gets the IExportSupport for all leaf browsables and then check the consistency.
                foreach (var browsableLeaf in browsableLeaves)
                {
                    // The null-conditional covers leaves for which no loaded provider gives a
                    // support provider. Those leaves, and leaves without export support, are left
                    // out of the result.
                    var exportSupport = GetSupportProviderForBrowsable(browsableLeaf)?.GetExportSupport();
                    if (exportSupport != null && !exportSupport.IsConsistent())
                    {
                        yield return browsableLeaf;
                    }
                }
            }
        }
        /// <summary>
        /// This is a lazy depth-first walk. A leaf is yielded first, then the children fetched with
        /// GetOnlyInitialized are walked in order. For a folder holding leaf A and a subfolder with
        /// leaf B, the order is A, B.
        /// </summary>
        private IEnumerable<IBrowsable> GetLeafBrowsables(IBrowsable browsable)
        {
            // If the given browsable is a leaf, return it
            if (CommandData.GenericBrowser.IsLeaf(browsable))
            {
                yield return browsable;
            }

            // Recursively try to get all leaves
            var children = CommandData.GenericBrowser.GetChildren(browsable, BrowsableCollectionBehavior.GetOnlyInitialized);
            foreach (IBrowsable child in children)
            {
                foreach (var leaf in GetLeafBrowsables(child))
                {
                    yield return leaf;
                }
            }
        }

        private IVciSupportProvider GetSupportProviderForBrowsable(IBrowsable browsable)
        {
            // Every call repeats the working context lookup and the DLC load, so Execute pays this
            // cost once per leaf.
            var workingContext = WorkingContext.FindWorkingContextForGivenObjects(new[] { browsable });
            // The filter selects DLCs by the full type name of IVciClientProvider.
            var loadFilter = new DlcLoadFilter { InterfaceIds = new[] { typeof(IVciClientProvider).FullName } };
            var logicProviders = workingContext.DlcManager.Load(loadFilter);
            IVciSupportProvider supportProvider = null;
            foreach (var dlc in logicProviders)
            {
                var provider = dlc as IVciClientProvider;
                if (provider == null)
                {
                    // A loaded DLC that fails the cast aborts the whole lookup instead of being
                    // skipped.
                    throw new System.InvalidOperationException("The client logic provider dlc was not an IVciClientProvider.");
                }
                // The first provider that returns non-null wins, and later ones are not asked. If
                // none does, or no DLC loads, null is returned.
                supportProvider = provider.GetSupportProvider(browsable);
                if (supportProvider != null)
                {
                    break;
                }
            }
            return supportProvider;
        }
        #endregion

        #region public override member
        public override MultiLanguageString GetDescription()
        {
            // The resource key is resolved relative to this type.
            return new MultiLanguageString("CommandDescription", GetType());
        }
        #endregion
    }
}
