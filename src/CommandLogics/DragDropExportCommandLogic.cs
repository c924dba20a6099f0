/*
 * Exports project objects dropped onto a workspace folder by writing them to that folder.
 * OnUpdateCommandUi enables the command only when a workspace exists, the drop target resolves to
 * an existing directory, and the drop is not the project root on its own. Execute resolves the
 * same target directory and walks the dropped objects into a map from each exportable object to
 * its destination folder. It retains those objects and runs an ExportMultipleCommandData through
 * the command processor. A persistent logger collects messages for the end or cancellation dialog,
 * and a bulk operation brackets the whole run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.CommonServices.FeedbackService;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.BusinessLogic;
using Siemens.Automation.Vci.ViewModel.UI.CommandBase;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;
using Siemens.Automation.Vci.Workflow.BL;
using Siemens.Automation.Vci.Workflow.BL.CommandData;
using Siemens.Automation.Vci.Workflow.BL.Logging;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    /// <summary>
    /// Command logic for the drag-and-drop export command; its command data supplies the dropped
    /// formattables, the target browsable, the browser and the export callbacks.
    /// </summary>
    [Private]
    internal class DragDropExportCommandLogic : VciViewModelCommandBaseWithEndDialogExtended<DragDropExportCommandData>
    {
        /// <summary>
        /// Injected services are kept for Execute; the feedback service is also passed to the base
        /// class, which uses it for the end dialogs.
        /// </summary>
        private readonly ICommandProcessor m_CommandProcessor;
        private readonly ILogCreator m_LogCreator;
        private readonly IFeedbackService m_FeedbackService;
        private readonly IProgressService m_ProgressService;
        private readonly IBulkService m_BulkService;
        /// <summary>
        /// Resource service id used both for the missing-workspace UserException and for the end
        /// and cancellation dialogs.
        /// </summary>
        private const string m_ServiceId = "Siemens.Automation.Vci.ViewModel";
        private const string m_MessageTitle = "TitleExportComplete";
        /// <summary>
        /// Message key used only by the cancellation dialog; the other dialog outcomes pass their
        /// keys directly.
        /// </summary>
        private const string m_MessageId = "ExportCancelled";

        public DragDropExportCommandLogic(DragDropExportCommandData commandData, ICommandProcessor commandProcessor,
            ILogCreator logCreator, IFeedbackService feedbackService, IProgressService progressService, IBulkService bulkService)
            : base(commandData, feedbackService)
        {
            m_CommandProcessor = commandProcessor;
            m_LogCreator = logCreator;
            m_FeedbackService = feedbackService;
            m_ProgressService = progressService;
            m_BulkService = bulkService;
        }

        /// <summary>
        /// Matches by command id alone, without inspecting the command data.
        /// </summary>
        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == DragDropExportCommandData.CommandId;
        }

        /// <summary>
        /// Called in UI-thread, check if current context makes sense for this command
        /// Command is visible for users, if this method returns true
        /// </summary>
        /// <param name="commandUiUpdate">Structure of properties to be updated</param>
        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null) throw new ArgumentNullException("commandUiUpdate");
            // Every early exit below returns true, so the entry stays visible as the summary
            // describes and only Enabled is set to false.
            if (((IVciViewModelInternal)CommandData.VciViewModel).Workspace == null)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }

            // The target must be a VciBrowsableWrapperBase, or the cast throws. The loop peels off
            // nested wrappers until a non-wrapper remains, e.g.
            // wrapper(wrapper(SubfolderBrowsable)) yields the SubfolderBrowsable.
            var inner = ((VciBrowsableWrapperBase)CommandData.TargetWorkspaceBrowsable).InnerBrowsable;
            while (inner is VciBrowsableWrapperBase)
                inner = ((VciBrowsableWrapperBase)inner).InnerBrowsable;

            ISafeDirectoryInfo targetDirectory = null;

            // A missing or invalid target disables the command. Any browsable type not listed
            // below leaves targetDirectory null, which also disables it.
            if (inner is MissingOrInvalidBrowsable)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }
            else if (inner is SubfolderBrowsable)
                targetDirectory = ((SubfolderBrowsable)inner).Directory;
            else if (inner is FileBrowsable)
                targetDirectory = ((FileBrowsable)inner).ParsedFile.FileInfo.Directory;
            else if (inner is InvalidFileBrowsable)
                targetDirectory = ((InvalidFileBrowsable)inner).ParentDirectory;
            else if (inner is ParentDirectoryBrowsable)
                targetDirectory = ((ParentDirectoryBrowsable)inner).ParentDirectory;
            else if (inner is DefaultClipboardTargetBrowsable)
                targetDirectory = ((DefaultClipboardTargetBrowsable)inner).CurrentDirectory;
            else if (inner is EmptyFolderBrowsable)
                targetDirectory = ((EmptyFolderBrowsable)inner).DirectoryInfo;

            if (targetDirectory == null)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }

            // Resolving a directory object is not enough; it must also exist on disk when the menu
            // is updated.
            if (!targetDirectory.Exists)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }

            // Converts the dropped formattables to clipboard objects; the using block disposes the
            // utility once the check is done.
            using (var clipboardUtility = ClipboardUtility.CreateDestinationSiteUtility(CommandData.SourceFormattables))
            {
                var targetClipboardObjects = clipboardUtility.Formatter.GetClipboardObjects();
                // If the source and target browsables are the same, the context menu entry should be hidden or disabled.
                if (targetClipboardObjects.Count == 1 && CommandData.VciViewModel.ProjectViewModel.RootBrowsable.Equals(targetClipboardObjects[0].RealObject))
                {
                    commandUiUpdate.Enabled = false;
                    return true;
                }
            }

            commandUiUpdate.Enabled = true;

            return true;
        }

        /// <summary>
        /// Runs the export and always returns a CommandResult unless resolving the target throws;
        /// every path, including early returns and exceptions, reaches the finally block.
        /// </summary>
        public override CommandResult Execute()
        {
            try
            {
                // Started before any other work so that the matching StopBulkOperation in finally
                // pairs with it on every exit path.
                m_BulkService.StartBulkOperation();

                var workspace = ((IVciViewModelInternal)CommandData.VciViewModel).Workspace;
                if (workspace == null)
                {
                    // This return still passes through finally, so the bulk operation is stopped.
                    return new CommandResult(CommandReturnCodes.Failed, null, new UserException(m_ServiceId, "WorkspaceMissing"));
                }

                var sourceObjects = new List<IBrowsable>();
                using (var clipboardUtility = ClipboardUtility.CreateDestinationSiteUtility(CommandData.SourceFormattables))
                {

                    var targetClipboardObjects = clipboardUtility.Formatter.GetClipboardObjects();

                    foreach (var item in targetClipboardObjects)
                    {
                        sourceObjects.Add(item.RealObject as IBrowsable);
                    }
                }

                // The working context is found from the dropped objects and supplies the DLC
                // manager. The log list provider is loaded with an as-cast, so it is null if the
                // loaded object does not implement ILogListProvider.
                var workingContext = WorkingContext.FindWorkingContextForGivenObjects(sourceObjects.ToArray());

                var logListProvider = workingContext.DlcManager.Load("Siemens.Automation.CommonServices.PersistentLogging.LogListProvider") as ILogListProvider;

                var vciLogger = new VciPersistentLogger(m_LogCreator, m_FeedbackService, logListProvider, MultilingualTextFactory.CreateResourceBased("ExportToWorkspaceLogName", typeof(DragDropExportCommandLogic)).ToString());

                // Same unwrapping and directory mapping as in OnUpdateCommandUi. Here
                // MissingOrInvalidBrowsable has no branch of its own, so it leaves targetDirectory
                // null and leads to the exception below.
                var inner = ((VciBrowsableWrapperBase)CommandData.TargetWorkspaceBrowsable).InnerBrowsable;
                while (inner is VciBrowsableWrapperBase)
                    inner = ((VciBrowsableWrapperBase)inner).InnerBrowsable;

                ISafeDirectoryInfo targetDirectory = null;

                if (inner is SubfolderBrowsable)
                    targetDirectory = ((SubfolderBrowsable)inner).Directory;
                else if (inner is FileBrowsable)
                    targetDirectory = ((FileBrowsable)inner).ParsedFile.FileInfo.Directory;
                else if (inner is InvalidFileBrowsable)
                    targetDirectory = ((InvalidFileBrowsable)inner).ParentDirectory;
                else if (inner is ParentDirectoryBrowsable)
                    targetDirectory = ((ParentDirectoryBrowsable)inner).ParentDirectory;
                else if (inner is DefaultClipboardTargetBrowsable)
                    targetDirectory = ((DefaultClipboardTargetBrowsable)inner).CurrentDirectory;
                else if (inner is EmptyFolderBrowsable)
                    targetDirectory = ((EmptyFolderBrowsable)inner).DirectoryInfo;

                if (targetDirectory == null)
                {
                    // Thrown rather than returned as a failed result; finally still stops the bulk
                    // operation.
                    throw new InvalidOperationException("The target was not valid");
                }

                // A missing directory only logs an error and skips the export. Control then falls
                // through to the normal end dialog and returns OK, with the error shown through
                // the log.
                if (!Directory.Exists(targetDirectory.FullName))
                {
                    vciLogger.AddMessage(new VciLogMessage(NotificationType.Error,
                        MultilingualTextFactory.CreateResourceBased("TargetDoesNotExist",
                                    typeof(DragDropExportCommandLogic),
                                    targetDirectory.FullName)));
                }
                else
                {
                    // ToArray runs the lazy recursive walk once, so support-provider lookups and
                    // path logging happen here before anything is retained or exported.
                    var allChildren = GetAllExportableItems(sourceObjects, targetDirectory.FullName, vciLogger).ToArray();

                    // Retain the browsables that will get changed during the export (especially the ones we are exporting to)
                    ((IVciViewModelInternal)CommandData.VciViewModel).RetainedBrowsables.Retain(allChildren.Select(item => item.Key).ToList());

                    // The progress reporter is created over the same objects being exported and is
                    // disposed when the export block ends.
                    using (var progress = new ExportProgress(allChildren.Select(item => item.Key), m_ProgressService))
                    {
                        var exportCommandData = new ExportMultipleCommandData(allChildren, workspace, vciLogger, CommandData.ConflictCallback, CommandData.CompileCallback, CommandData.CustomerAddInCallback, progress, CommandData.VciViewModel.WorkspaceViewModel.ConfiguredVersionControlAddIn);

                        // Exceptions from the export are read from the returned result instead of
                        // being caught here.
                        var exportResult = exportCommandData.
                        ExecuteCallerHandlesReturnedException(m_CommandProcessor);

                        var exception = exportResult.Exception;
                        // A failed result carrying CancelOperationException counts as a user
                        // cancellation. It writes the log, shows the cancellation dialog and
                        // reports Canceled rather than Failed.
                        if (exportResult.ReturnCode == CommandReturnCodes.Failed && exception is CancelOperationException)
                        {
                            vciLogger.WriteLog();
                            DisplayCancellationDialog(vciLogger, typeof(DragDropExportCommandLogic), m_ServiceId,
                                m_MessageTitle, m_MessageId);
                            return new CommandResult(CommandReturnCodes.Canceled);
                        }

                        // Any other failure is returned with its exception, after the log is written.
                        if (exception != null)
                        {
                            vciLogger.WriteLog();
                            return exportResult;
                        }
                    }
                }

                // Reached after a successful export and after a missing target directory. The end
                // dialog chooses among the success, error, warning and already-linked messages.
                vciLogger.WriteLog();
                DisplayEndDialog(vciLogger, typeof(DragDropExportCommandLogic), m_ServiceId, m_MessageTitle,
                    "ExportCompletedSuccessfully", "ExportCompletedWithErrors", "ExportCompletedWithWarnings",
                    "AlreadyLinkedObjectExportCompleted");
                return new CommandResult(CommandReturnCodes.OK);
            }
            finally
            {
                m_BulkService.StopBulkOperation();
            }
        }
        /// <summary>
        /// Merges the exportable objects found under every dropped source into one map from object
        /// to destination folder.
        /// </summary>
        private IEnumerable<KeyValuePair<IBrowsable, ISafeDirectoryInfo>> GetAllExportableItems(IEnumerable<IBrowsable> sourceObjects, string directoryPath, VciPersistentLogger vciLogger)
        {
            // A browsable reached twice, for example when it is dropped both directly and through
            // its parent, keeps the folder it was reached with first.
            var items = new Dictionary<IBrowsable, ISafeDirectoryInfo>();
            // Sources are processed in drop order, so the first source that reaches an object
            // decides its folder.
            foreach (var item in sourceObjects)
            {
                // The util will check whether the sourceObject is not valid for export, so there is no need to do this here as well.
                foreach (var child in GetChildrenAndPaths(item, directoryPath, vciLogger))
                    if (!items.ContainsKey(child.Key))
                        items.Add(child.Key, child.Value);
            }

            return items;
        }

        /// <summary>
        /// Loads every DLC registered for IVciClientProvider in the browsable's working context and
        /// returns the first non-null support provider. It returns null if none supports the
        /// browsable and throws if a loaded DLC does not implement the interface.
        /// </summary>
        private IVciSupportProvider GetSupportProviderForBrowsable(IBrowsable browsable)
        {
            var workingContext = WorkingContext.FindWorkingContextForGivenObjects(new[] { browsable });
            var clientLogicProviders = workingContext.DlcManager.Load(new DlcLoadFilter { InterfaceIds = new[] { typeof(IVciClientProvider).FullName } });
            IVciSupportProvider supportProvider = null;
            foreach (var item in clientLogicProviders)
            {
                if (!(item is IVciClientProvider vciClientProvider))
                {
                    throw new InvalidOperationException("The client logic provider dlc was not an IVciClientProvider.");
                }
                if ((supportProvider = vciClientProvider.GetSupportProvider(browsable)) != null)
                    break;
            }
            return supportProvider;
        }


        /// <summary>
        /// Recursive iterator. An exportable browsable yields itself paired with currentPath.
        /// Otherwise each child is searched with the parent's name appended to the path. Example:
        /// dropping non-exportable folder A, which holds exportable B, onto C:\ws maps B to
        /// C:\ws\A.
        /// </summary>
        private IEnumerable<KeyValuePair<IBrowsable, ISafeDirectoryInfo>> GetChildrenAndPaths(IBrowsable browsable,
            string currentPath, VciPersistentLogger vciLogger)
        {

            //Check if the given browsable can currently be exported
            if (GetSupportProviderForBrowsable(browsable)
                ?.GetExportSupport() != null)
            {
                // An invalid path logs InvalidPath and yields nothing for this branch; other
                // branches continue.
                if (!SafeDirectoryInfo.TryCreate(currentPath, out var newDir))
                {
                    vciLogger.AddMessage(new VciLogMessage(NotificationType.Error,
                        MultilingualTextFactory.CreateResourceBased("InvalidPath",
                            typeof(DragDropExportCommandLogic),
                            currentPath)));
                    yield break;
                }
                yield return new KeyValuePair<IBrowsable, ISafeDirectoryInfo>(
                    browsable, newDir);
            }
            else
            {
                // Only reached when the browsable is not exportable itself, so a container is
                // descended into instead of exported.
                var browsableChildren = CommandData.GenericBrowser.GetChildren(browsable,
                    BrowsableCollectionBehavior.Default);

                foreach (IBrowsable browsableChild in browsableChildren)
                {
                    // The parent's name is read through the property named by its type's name
                    // attribute. An as-cast is used, so a non-string value becomes null and adds
                    // an empty segment after the backslash.
                    var propertyContainer =
                        ServiceProviderHelper.AccessService<IPropertyContainer>(browsable);
                    var nameOfName = browsable.GetBrowsableType().GetNameOfNameAttribute();
                    var parentFolderName = propertyContainer[nameOfName].PropertyValue as string;

                    // Each recursion level adds one folder segment, e.g. C:\ws\A\B for an object
                    // two levels below the dropped folder.
                    foreach (var childAndPath in GetChildrenAndPaths(browsableChild,
                        currentPath + "\\" + parentFolderName, vciLogger))
                        yield return childAndPath;
                }
            }
        }

        /// <summary>
        /// The description is a resource key resolved against the runtime type of this command
        /// logic.
        /// </summary>
        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString(@"CommandDescription", this.GetType());
        }
    }
}
