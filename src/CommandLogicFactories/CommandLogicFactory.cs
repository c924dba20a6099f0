/*
 * Maps incoming commands to the logic that handles them. The factory is built from a dictionary
 * whose keys are each logic's IsResponsible predicate and whose values parse the command into its
 * typed command data and construct the logic. The services are captured by these lambdas when the
 * dictionary is built, so every logic created shares the instances given to the constructor.
 * Logics that report feedback or do bulk work get most or all of the services; the others get only
 * their parsed data, or that and the command processor.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.CommandLogics;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogicFactories
{
   /// <summary>
   /// The command logic factory.
   /// </summary>
   [Private]

   internal class CommandLogicFactory : CommandLogicFactoryBase
   {
      /// <summary>
      /// The services are not kept in fields; they live on only in the closures built by
      /// BuildDictionary, and the finished dictionary goes to the base constructor.
      /// </summary>
      public CommandLogicFactory( ICommandProcessor commandProcessor, ILogCreator logCreator, IFeedbackService feedbackService, CommonServices.ProgressService.IProgressService progressService, ILogListProvider logListProvider, Basics.IBulkService bulkService )
         : base( BuildDictionary( commandProcessor, logCreator, feedbackService, progressService, logListProvider, bulkService ) )
      {
      }

      /// <summary>
      /// Parse and the logic constructor run only when a value delegate is invoked for a command,
      /// not while the dictionary is built. Entries are set through the indexer, so a second entry
      /// whose key delegate compares equal to an earlier one would replace it rather than throw.
      /// </summary>
      private static Dictionary<Func<ICommand, bool>, Func<ICommand, ICommandLogic>> BuildDictionary( ICommandProcessor commandProcessor, ILogCreator logCreator, IFeedbackService feedbackService, CommonServices.ProgressService.IProgressService progressService, ILogListProvider logListProvider, Basics.IBulkService bulkService )
      {
         // Only ExecuteActionsForSelectedItemsCommandLogic receives logListProvider; the drag-drop
         // export and import and both sync logics get the other five services, while the
         // navigation, go-to, compile, compare and refresh-sync-status logics get just the command
         // processor.
         return new Dictionary<Func<ICommand, bool>, Func<ICommand, ICommandLogic>>()
         {
            //Workspace
            [ConfigureWorkspaceCommandLogic.IsResponsible] = cmd => new ConfigureWorkspaceCommandLogic( ConfigureWorkspaceCommandData.Parse( cmd ) ),
            [RefreshWorkspaceCommandLogic.IsResponsible] = cmd => new RefreshWorkspaceCommandLogic( RefreshWorkspaceCommandData.Parse( cmd ) ),
            [LaunchWorkspaceFileExplorerCommandLogic.IsResponsible] = cmd => new LaunchWorkspaceFileExplorerCommandLogic( LaunchWorkspaceFileExplorerCommandData.Parse( cmd ) ),
            [NavigateWorkspaceCommandLogic.IsResponsible] = cmd => new NavigateWorkspaceCommandLogic( NavigateWorkspaceCommandData.Parse( cmd ), commandProcessor ),

            //DragDrop
            [DragDropExportCommandLogic.IsResponsible] = cmd => new DragDropExportCommandLogic( DragDropExportCommandData.Parse( cmd ), commandProcessor, logCreator, feedbackService, progressService, bulkService),
            [DragDropWorkspaceToWorkspaceCommandLogic.IsResponsible] = cmd => new DragDropWorkspaceToWorkspaceCommandLogic( DragDropWorkspaceToWorkspaceCommandData.Parse( cmd ) ),

            //Sync
            [SyncToWorkspaceCommandLogic.IsResponsible] = cmd => new SyncToWorkspaceCommandLogic( SyncToWorkspaceCommandData.Parse( cmd ), commandProcessor, logCreator, feedbackService, progressService, bulkService ),
            [SyncToProjectCommandLogic.IsResponsible] = cmd => new SyncToProjectCommandLogic( SyncToProjectCommandData.Parse( cmd ), commandProcessor, logCreator, feedbackService, progressService, bulkService ),
            
            //DragDrop
            [DragDropImportCommandLogic.IsResponsible] = cmd => new DragDropImportCommandLogic( DragDropImportCommandData.Parse( cmd ), commandProcessor, logCreator, feedbackService, progressService, bulkService ),
            
            //Set export action
            [SetExportActionCommandLogic.IsResponsible] = cmd => new SetExportActionCommandLogic( SetExportActionCommandData.Parse( cmd ) ),

            //Set import action
            [SetImportActionCommandLogic.IsResponsible] = cmd => new SetImportActionCommandLogic( SetImportActionCommandData.Parse( cmd ) ),

            //Goto Project navigator
            [GoToItemInPnvCommandLogic.IsResponsible] = cmd => new GoToItemInPnvCommandLogic( GoToItemInPnvCommandData.Parse( cmd ), commandProcessor ),

            //GoToLinkedWorkspaceFile
            [GoToLinkedWorkspaceFileCommandLogic.IsResponsible] = cmd => new GoToLinkedWorkspaceFileCommandLogic( GoToLinkedWorkspaceFileCommandData.Parse( cmd ), commandProcessor ),

            //Unlink
            [UnlinkCommandLogic.IsResponsible] = cmd => new UnlinkCommandLogic( UnlinkCommandData.Parse( cmd ) ),

            //Compile
            [CompileCommandLogic.IsResponsible] = cmd => new CompileCommandLogic( CompileCommandData.Parse( cmd ), commandProcessor),

            //Compare file
            [CompareWSFileCommandLogic.IsResponsible] = cmd => new CompareWSFileCommandLogic( CompareWSFileCommandData.Parse( cmd ), commandProcessor),

            //Refresh sync status
            [RefreshSyncStatusCommandLogic.IsResponsible] = cmd => new RefreshSyncStatusCommandLogic( RefreshSyncStatusCommandData.Parse( cmd ), commandProcessor ),

            //Multiselect
            [SetActionsForSelectedItemsCommandLogic.IsResponsible] = cmd => new SetActionsForSelectedItemsCommandLogic( SetActionsForSelectedItemsCommandData.Parse( cmd ) ),
            [SetActionsForSelectedItemsWithChangesCommandLogic.IsResponsible] = cmd => new SetActionsForSelectedItemsWithChangesCommandLogic( SetActionsForSelectedItemsWithChangesCommandData.Parse( cmd ) ),
            [ResetActionsForSelectedItemsCommandLogic.IsResponsible] = cmd => new ResetActionsForSelectedItemsCommandLogic( ResetActionsForSelectedItemsCommandData.Parse( cmd ) ),

            [ExecuteActionsForSelectedItemsCommandLogic.IsResponsible] = cmd => new ExecuteActionsForSelectedItemsCommandLogic( ExecuteActionsForSelectedItemsCommandData.Parse( cmd ), commandProcessor, logCreator, feedbackService, progressService, logListProvider, bulkService ),

            //Filter
            [FilterCommandLogic.IsResponsible] = cmd => new FilterCommandLogic( FilterCommandData.Parse(cmd) ),
            [FilterWorkspaceViewCommandLogic.IsResponsible] = cmd => new FilterWorkspaceViewCommandLogic( FilterWorkspaceViewCommandData.Parse( cmd ) ),

            //Refresh
            [RefreshProjectViewCommandLogic.IsResponsible] = cmd => new RefreshProjectViewCommandLogic( RefreshProjectViewCommandData.Parse( cmd ) ),
         };
      }
   }
}
