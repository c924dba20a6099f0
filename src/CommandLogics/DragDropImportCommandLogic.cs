/*
 * Imports dropped files and folders into a target project of the workspace. OnUpdateCommandUi
 * enables the command only when a workspace exists, the dropped objects include at least one
 * folder or file browsable, and some client provider gives the target non-null import support.
 * Execute runs inside a bulk operation: it reads the dropped clipboard objects, flattens folders
 * recursively into file and relative-path pairs, and passes them to ImportMultipleCommandData
 * through the command processor, with a progress reporter and a persistent logger. On success the
 * imported elements are retained by the view model and mapped by their core object Guid, then the
 * log is written and an end dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.Extensions;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util.BusinessLogic;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering;
using Siemens.Automation.Vci.ViewModel.UI.BusinessLogic;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.CommandBase;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;
using Siemens.Automation.Vci.Workflow.BL;
using Siemens.Automation.Vci.Workflow.BL.CommandData;
using Siemens.Automation.Vci.Workflow.BL.Logging;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
	[Private]
	internal class DragDropImportCommandLogic : VciViewModelCommandBase<DragDropImportCommandData>
	{
		#region Constructors (1) 

		/// <summary>
		/// The working context is resolved once, from the target browsable, and Execute uses it to
		/// load the log list provider; TargetSupportsImport resolves its own context on every call
		/// instead.
		/// </summary>
		public DragDropImportCommandLogic(DragDropImportCommandData commandData, ICommandProcessor commandProcessor,
			ILogCreator logCreator, IFeedbackService feedbackService, IProgressService progressService, IBulkService bulkService)
			: base(commandData, feedbackService)
		{
			m_CommandProcessor = commandProcessor;
			m_LogCreator = logCreator;
			m_FeedbackService = feedbackService;
			m_ProgressService = progressService;
			m_BulkService = bulkService;
			m_WorkingContext = WorkingContext.FindWorkingContextForGivenObjects(new IBrowsable[] { commandData.TargetProjectBrowsable });
		}

		#endregion Constructors 
		#region Methods (3) 

		#region Public Methods (3)

		/// <summary>
		/// Matches on the command ID alone; the command data itself is not inspected.
		/// </summary>
		internal static bool IsResponsible(ICommand command)
		{
			return command.CommandID == DragDropImportCommandData.CommandId;
		}

		/// <summary>
		/// Always returns true once the argument is non-null; the first failing check disables the
		/// command, and it is enabled only when all three checks pass.
		/// </summary>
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

			if (!SourceObjectsAreValid())
			{
				commandUiUpdate.Enabled = false;
				return true;
			}

			if (!TargetSupportsImport())
			{
				commandUiUpdate.Enabled = false;
				return true;
			}

			commandUiUpdate.Enabled = true;
			return true;
		}

		public override CommandResult Execute()
		{
			try
			{
				// Started inside the try, so the early Fail returns, the cancellation return and
				// any exception all pass through the finally that stops the bulk operation.
				m_BulkService.StartBulkOperation();

				IWorkspace workspace = ((IVciViewModelInternal)CommandData.VciViewModel).Workspace;
				if (workspace == null)
				{
					return new CommandResult(CommandReturnCodes.Fail, null,
						new UserException(
							m_ServiceId, "WorkspaceMissing"));
				}

				// An entry is null when RealObject is not an IBrowsable; such entries match
				// neither cast in the loop below and are skipped.
				IList<IBrowsable> sourceObjects = new List<IBrowsable>();

				using (IClipboardUtility sourceUtility
					= ClipboardUtility.CreateDestinationSiteUtility(CommandData.SourceFormattables))
				{
					foreach (ITargetClipboardObject targetClipboardObject in sourceUtility.Formatter.GetClipboardObjects())
					{
						sourceObjects.Add(targetClipboardObject.RealObject as IBrowsable);
					}
				}

				// Loaded by its name and cast with as, so a mismatched result reaches the logger
				// as null.
				ILogListProvider logListProvider
					= m_WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.PersistentLogging.LogListProvider") as
					  ILogListProvider;

				VciPersistentLogger vciPersistentLogger = new VciPersistentLogger(m_LogCreator, m_FeedbackService, logListProvider,
					MultilingualTextFactory.CreateResourceBased("ImportFromWorkspaceLogName", typeof(DragDropImportCommandLogic)).ToString());

				// Precondition: the target must be a VciBrowsableWrapperBase, or this cast throws;
				// the loop then peels off every wrapper layer, so the import gets the innermost
				// browsable.
				IBrowsable inner = ((VciBrowsableWrapperBase)CommandData.TargetProjectBrowsable).InnerBrowsable;
				while (inner is VciBrowsableWrapperBase)
				{
					inner = ((VciBrowsableWrapperBase)inner).InnerBrowsable;
				}

				// Stays empty for dropped top-level items: a dropped file gets an empty path,
				// files in a dropped folder A get "\A", and files in its subfolder B get "\A\B".
				string relativePath = string.Empty;

				IList<KeyValuePair<ISafeFileInfo, string>> filesToImport = new List<KeyValuePair<ISafeFileInfo, string>>();
				foreach (IBrowsable source in sourceObjects)
				{
					SubfolderBrowsable subfolderBrowsable = source as SubfolderBrowsable;

					if (subfolderBrowsable != null)
					{
						try
						{
							// The helper is a lazy iterator, so directories are only read while it
							// is enumerated here, which is why a PathTooLongException surfaces
							// inside this try; the whole drop is then abandoned and nothing is
							// imported.
							GetFileAndRelativePath(subfolderBrowsable.Directory, relativePath).ForEach(
								p => filesToImport.Add(p));
						}
						catch (PathTooLongException)
						{
							return new CommandResult(CommandReturnCodes.Fail, null,
								new UserException(
									m_ServiceId, "PathTooLong"));
						}
					}

					FileBrowsable fileBrowsable = source as FileBrowsable;
					if (fileBrowsable != null)
					{
						filesToImport.Add(new KeyValuePair<ISafeFileInfo, string>(fileBrowsable.ParsedFile.FileInfo, relativePath));
					}
				}

				// Progress is tracked over the file keys only; the reporter is disposed when the
				// import and the retention steps finish.
				using (IVciProgress<ISafeFileInfo> progress = new ImportProgress(filesToImport.Select(item => item.Key), m_ProgressService))
				{
					// Perform the import
					CommandResult importResult = new ImportMultipleCommandData(inner, filesToImport, workspace,
						vciPersistentLogger, CommandData.ConflictCallback, progress).ExecuteCallerHandlesReturnedException(
							m_CommandProcessor);

					// A cancelled import is detected by its exception type and reported to the
					// caller as Success, after the partial log is written and the cancellation
					// dialog is shown.
					if (importResult.ReturnCode != CommandReturnCodes.Success
						&& importResult.Exception is CancelOperationException)
					{
						vciPersistentLogger.WriteLog();
						DisplayCancellationDialog(vciPersistentLogger, typeof(DragDropImportCommandLogic), m_ServiceId, m_MessageTitle,
							"ImportCancelled");
						return new CommandResult(CommandReturnCodes.Success);
					}

					// Any other failure is returned as it is, after the partial log is written.
					if (importResult.ReturnCode != CommandReturnCodes.Success)
					{
						vciPersistentLogger.WriteLog();
						return importResult;
					}

					IRetentionHandler retainer = ((IVciViewModelInternal)CommandData.VciViewModel).RetainedBrowsables;
					// ReturnValue must be an IEnumerable of IBrowsable; ToDictionary throws if two
					// imported elements share a core object Guid.
					List<IBrowsable> importedElements = ((IEnumerable<IBrowsable>)importResult.ReturnValue).ToList();

					Dictionary<Guid, IBrowsable> importMap = importedElements.ToDictionary(item
						=> item.AccessService<ICoreObject>().Guid);

					retainer.Retain(importedElements);
					retainer.AddImportItems(importMap);
				}

				// Reached only after a successful import; the three message keys cover a clean
				// result, a result with errors and a result with warnings.
				vciPersistentLogger.WriteLog();
				DisplayEndDialog(vciPersistentLogger, typeof(DragDropImportCommandLogic), m_ServiceId, m_MessageTitle,
					"ImportCompletedSuccessfully", "ImportCompletedWithErrors", "ImportCompletedWithWarnings");

				return new CommandResult(CommandReturnCodes.Success);
			}
			finally
			{
				m_BulkService.StopBulkOperation();
			}
		}
		#endregion Public Methods 

		#region Private Methods (5) 

		// define a (recursive) method that can list all files as the return value and report all the relative pathes of the files 
		// (from the top level directory of the listed files all the way) as a keyValuePair with the files being the key and the
		// relative path being the value 
		private IEnumerable<KeyValuePair<ISafeFileInfo, string>> GetFileAndRelativePath(
			ISafeDirectoryInfo subFolder, string relativePath)
		{
			ISafeFileInfo[] files = subFolder.GetValidFiles();
			// Each call appends its own folder name to the path it received, so recursion builds
			// the path one level at a time; a folder's own files are yielded before those of any
			// subfolder.
			String newRelativePath = relativePath + @"\" + subFolder.Name;

			foreach (ISafeFileInfo file in files)
			{
				yield return new KeyValuePair<ISafeFileInfo, string>(file, newRelativePath);
			}

			// Subfolders are walked depth first, each fully before the next, and each passes the
			// extended path down.
			ISafeDirectoryInfo[] directories = subFolder.GetValidDirectories();
			foreach (ISafeDirectoryInfo directory in directories)
			{
				foreach (KeyValuePair<ISafeFileInfo, string> fileAndPath in GetFileAndRelativePath(
					directory, newRelativePath))
				{
					yield return fileAndPath;
				}
			}
		}

		/// <summary>
		/// The "CommandDescription" resource is looked up against the runtime type of this
		/// instance.
		/// </summary>
		public override MultiLanguageString GetDescription()
		{
			return new MultiLanguageString("CommandDescription", GetType());
		}

		private bool SourceObjectsAreValid()
		{
			IList<IBrowsable> sourceObjects = new List<IBrowsable>();

			using (IClipboardUtility sourceUtility
				= ClipboardUtility.CreateDestinationSiteUtility(CommandData.SourceFormattables))
			{
				foreach (ITargetClipboardObject targetClipboardObject in sourceUtility.Formatter.GetClipboardObjects())
				{
					sourceObjects.Add(targetClipboardObject.RealObject as IBrowsable);
				}
			}

			// One folder or file browsable is enough to pass; other dropped objects next to it do
			// not make the drop invalid.
			if (!sourceObjects.Any(so => so is SubfolderBrowsable))
			{
				if (!sourceObjects.Any(so => so is FileBrowsable))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Both a provider and its import support must exist; a provider without import support
		/// still disables the command.
		/// </summary>
		private bool TargetSupportsImport()
		{
			IVciSupportProvider supportProvider = GetSupportProviderForBrowsable(CommandData.TargetProjectBrowsable);
			if (supportProvider == null)
			{
				return false;
			}

			if (supportProvider.GetImportSupport() == null)
			{
				return false;
			}

			return true;
		}

		private IVciSupportProvider GetSupportProviderForBrowsable(IBrowsable browsable)
		{
			// Providers are tried in the order the DLC manager returns them, and the first
			// non-null support provider wins; null is returned when none answers, and a loaded DLC
			// that is not an IVciClientProvider throws InvalidOperationException.
			IWorkingContext workingContext = WorkingContext.FindWorkingContextForGivenObjects(new IBrowsable[] { browsable });
			IDlc[] clientLogicProviders =
				workingContext.DlcManager.Load(
					new DlcLoadFilter { InterfaceIds = new[] { typeof(IVciClientProvider).FullName } });

			IVciSupportProvider supportProvider = null;
			foreach (IDlc clientLogicProvider in clientLogicProviders)
			{
				IVciClientProvider vciClientProvider = clientLogicProvider as IVciClientProvider;
				if (vciClientProvider == null)
				{
					throw new InvalidOperationException("The client logic provider dlc was not an IVciClientProvider.");
				}

				supportProvider = vciClientProvider.GetSupportProvider(browsable);
				if (supportProvider != null)
				{
					break;
				}
			}

			return supportProvider;
		}
		#endregion Private Methods 
		#endregion Methods 

		#region Fields (7) 

		/// <summary>
		/// Used as the service ID for the UserException messages and the end and cancellation
		/// dialogs.
		/// </summary>
		private const string m_ServiceId = "Siemens.Automation.Vci.ViewModel";
		/// <summary>
		/// Resource key for the title of the end and cancellation dialogs.
		/// </summary>
		private const string m_MessageTitle = "TitleImportComplete";

		private readonly ICommandProcessor m_CommandProcessor;
		private readonly ILogCreator m_LogCreator;
		private readonly IFeedbackService m_FeedbackService;
		private readonly IWorkingContext m_WorkingContext;
		private readonly IProgressService m_ProgressService;
		private readonly IBulkService m_BulkService;

		#endregion Fields 
	}
}
