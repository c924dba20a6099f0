/*
 * Workspace command handler that, when asked for its command logic factory, loads six common
 * services from the given loader and hands them all to a new CommandLogicFactory.
 */
using System;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandLogicFactories;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;


namespace Siemens.Automation.Vci.ViewModel.UI.CommandHandler
{
   /// <summary>
   /// This class implements the command handler of the workspace.
   /// </summary>
   [Private]
   internal class CommandHandler : CommandHandlerBase
   {
      /// <summary>
      /// Throws on a null loader before loading anything; each loaded service is passed on exactly
      /// as returned, with no null checks here.
      /// </summary>
      protected override ICommandLogicFactory CreateCommandLogicFactory( CommonServiceLoader commonServiceLoader )
      {
         if (commonServiceLoader == null)
         {
            throw new ArgumentNullException(nameof(commonServiceLoader));
         }

         var commandProcessor = commonServiceLoader.LoadCommandProcessor();
         var logCreator = commonServiceLoader.LoadLogCreator();
         var feedbackService = commonServiceLoader.LoadFeedbackService();
         var progressService = commonServiceLoader.LoadProgressService();
         var logListProvider = commonServiceLoader.LoadLogListProvider();
         var bulkService = commonServiceLoader.LoadBulkService();

         return new CommandLogicFactory( commandProcessor, logCreator, feedbackService, progressService, logListProvider, bulkService );
      }
   }
}
