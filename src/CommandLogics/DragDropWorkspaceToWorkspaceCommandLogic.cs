/*
 * Moves files and subfolders dragged within the workspace view into the folder they were dropped
 * on. The drop target is resolved by peeling VciBrowsableWrapperBase layers down to the real
 * browsable. A SubfolderBrowsable yields its Directory and a ParentDirectoryBrowsable yields its
 * ParentDirectory. OnUpdateCommandUi enables the command only when a workspace exists and that
 * directory exists. Execute repeats the resolution and returns a WorkspaceMissing recoverable
 * error when the workspace or the directory is missing. It then moves each FileBrowsable as a file
 * and each SubfolderBrowsable as a directory, and skips any other item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Util;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    [Private]
    class DragDropWorkspaceToWorkspaceCommandLogic : CommandLogicBase<DragDropWorkspaceToWorkspaceCommandData>
    {
        public DragDropWorkspaceToWorkspaceCommandLogic(DragDropWorkspaceToWorkspaceCommandData commandData)
            : base(commandData)
        { }

        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == DragDropWorkspaceToWorkspaceCommandData.CommandId;
        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (commandUiUpdate == null)
            {
                throw new ArgumentNullException("commandUiUpdate");
            }

            if (((IVciViewModelInternal)CommandData.VciViewModel).Workspace == null)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }

            // The cast assumes the target is wrapped at least once. The loop then peels any
            // further layers, so wrapper → wrapper → SubfolderBrowsable ends at the subfolder.
            IBrowsable currentBrowsable = ((VciBrowsableWrapperBase)CommandData.TargetWorkspaceBrowsable).InnerBrowsable;
            while (currentBrowsable is VciBrowsableWrapperBase)
            {
                currentBrowsable = ((VciBrowsableWrapperBase)currentBrowsable).InnerBrowsable;
            }

            ISafeDirectoryInfo targetDirectory = null;

            // An invalid target disables the command at once. Any other browsable kind not matched
            // below leaves targetDirectory null and is disabled further down.
            if (currentBrowsable is MissingOrInvalidBrowsable)
            {
                commandUiUpdate.Enabled = false;
                return true;
            }
            else if (currentBrowsable is SubfolderBrowsable)
            {
                targetDirectory = ((SubfolderBrowsable)currentBrowsable).Directory;
            }
            else if (currentBrowsable is ParentDirectoryBrowsable)
            {
                targetDirectory = ((ParentDirectoryBrowsable)currentBrowsable).ParentDirectory;
            }

            // The directory must also exist on disk, so a folder deleted outside the tool cannot
            // be a drop target.
            if (targetDirectory != null && targetDirectory.Exists)
            {
                commandUiUpdate.Enabled = true;
                return true;
            }

            commandUiUpdate.Enabled = false;
            return true;
        }

        public override CommandResult Execute()
        {
            // Same workspace check as the UI update, because Execute can be called without a prior
            // enable check.
            if (((IVciViewModelInternal)CommandData.VciViewModel).Workspace == null)
            {
                return new CommandResult(CommandReturnCodes.RecoverableError, null, new UserException("Siemens.Automation.Vci.ViewModel", "WorkspaceMissing"));
            }

            IList<IBrowsable> sourceItems = new List<IBrowsable>();

            // The source items are gathered inside the using block, so the clipboard utility is
            // disposed before any file is moved. A real object that is not an IBrowsable becomes
            // null, matches neither branch of the move loop and is skipped.
            using (var sourceUtil = ClipboardUtility.CreateDestinationSiteUtility(CommandData.SourceFormattables))
            {
                foreach (ITargetClipboardObject clipboardObject in sourceUtil.Formatter.GetClipboardObjects())
                {
                    sourceItems.Add(clipboardObject.RealObject as IBrowsable);
                }
            }

            IBrowsable currentBrowsable = ((VciBrowsableWrapperBase)CommandData.TargetWorkspaceBrowsable).InnerBrowsable;
            while (currentBrowsable is VciBrowsableWrapperBase)
            {
                currentBrowsable = ((VciBrowsableWrapperBase)currentBrowsable).InnerBrowsable;
            }

            ISafeDirectoryInfo targetDirectory = null;

            if (currentBrowsable is SubfolderBrowsable)
            {
                targetDirectory = ((SubfolderBrowsable)currentBrowsable).Directory;
            }
            else if (currentBrowsable is ParentDirectoryBrowsable)
            {
                targetDirectory = ((ParentDirectoryBrowsable)currentBrowsable).ParentDirectory;
            }

            // Unlike the UI update, which disables the command, an unresolvable target here
            // (including MissingOrInvalidBrowsable) is treated as a broken precondition and
            // throws.
            if (targetDirectory == null)
            {
                throw new InvalidOperationException("The target was not valid");
            }

            // Checked again against the file system, since the folder may have been removed after
            // the UI update enabled the command.
            if (!Directory.Exists(targetDirectory.FullName))
            {
                return new CommandResult(CommandReturnCodes.RecoverableError, null, new UserException("Siemens.Automation.Vci.ViewModel", "WorkspaceMissing"));
            }

            var fileHandling = new FileHandlingSupport();

            foreach (IBrowsable item in sourceItems)
            {
                if (item is FileBrowsable)
                {
                    ISafeFileInfo targetFile;
                    // The new path is the target folder plus the file's own name, so a.txt dropped
                    // on folder X becomes X\a.txt. If the path cannot be created, the item is
                    // silently skipped.
                    if (SafeFileInfo.TryCreate(Path.Combine(targetDirectory.FullName, ((FileBrowsable)item).ParsedFile.FileInfo.Name), out targetFile))
                    {
                        fileHandling.MoveFile(((FileBrowsable)item).ParsedFile.FileInfo, targetFile);
                    }
                }
                else if (item is SubfolderBrowsable)
                {
                    ISafeDirectoryInfo targetSubDirectory;
                    // A moved folder keeps its name under the target. An invalid combined path
                    // skips the folder without an error.
                    if (SafeDirectoryInfo.TryCreate(Path.Combine(targetDirectory.FullName, ((SubfolderBrowsable)item).Directory.Name), out targetSubDirectory))
                    {
                        fileHandling.MoveDirectory(((SubfolderBrowsable)item).Directory, targetSubDirectory);
                    }
                }
            }

            // Ok is returned whatever the number of items actually moved, including none.
            return new CommandResult(CommandReturnCodes.Ok);
        }

        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", this.GetType());
        }
    }
}
