/*
 * Turns a command's persistent log into an end-of-command feedback message. It counts the log's
 * errors, warnings and successes, builds a navigator and link label over the readable log, and
 * sends the chosen message id to the feedback service's default context twice, once as quick info
 * and once as log info. The title is set on that shared context before the two Log calls and reset
 * to null after them. If the logger yields no readable log, nothing is shown. The extended class
 * also counts already-linked entries and adds an info message for a log with no errors, warnings
 * or successes.
 */
using System;
using System.Linq;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.CommonServices.FeedbackService;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.Basics;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.DialogHandling;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;
using Siemens.Automation.Vci.Workflow.BL.Logging;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandBase
{
   /// <summary>
   /// Generic command logic base that keeps the feedback service given at construction and offers
   /// derived command logics helpers to report a logger's outcome.
   /// </summary>
   internal abstract class VciViewModelCommandBase< TCommandData > : CommandLogicBase< TCommandData > where TCommandData : ICommandData
   {
      /// <summary>
      /// Stored as given with no null check, so a null service only fails once a dialog reaches its
      /// first use of the default context.
      /// </summary>
      private IFeedbackService m_FeedbackService;

      protected VciViewModelCommandBase( TCommandData commandData, IFeedbackService feedbackService )
         : base( commandData )
      {
         this.m_FeedbackService = feedbackService;
      }

      /// <summary>
      /// Shows one message whatever the counts; its argument array always holds error, warnings,
      /// successes and then the label, in that order.
      /// </summary>
      protected void DisplayCancellationDialog( VciPersistentLogger vciLogger, Type creatorType, string serviceId, string title, string messageId)
      {
         if (vciLogger == null)
         {
            throw new ArgumentNullException(nameof(vciLogger));
         }

         ILocationNavigator locationNavigator;
         MessageCellUILinkLabel label;
         // Without a readable log there is nothing to link to, so the method returns before any
         // title is set or message logged.
         if (!TryGetLocationNavigatorAndLabel( vciLogger, out locationNavigator, out label ))
         {
            return;
         }

         int successes;
         int warnings;
         int error;

         GetLogStatistics( vciLogger, out error, out successes , out warnings );

         // The title is set on the shared default context rather than passed to Log, so it must be
         // set before both calls and is reset to null afterwards so it is not left on the context.
         m_FeedbackService.DefaultContext.TitleMultiLanguageString = new MultiLanguageString( title, creatorType );
         // Each of the two Log calls gets its own parameter object and array; only the display
         // strategy differs between them.
         m_FeedbackService.DefaultContext.Log( serviceId, messageId, DisplayStrategy.QuickInfo, new MessageCellParameters( locationNavigator, new object[] { error, warnings, successes, label } ) );
         m_FeedbackService.DefaultContext.Log( serviceId, messageId, DisplayStrategy.LogInfo, new MessageCellParameters( locationNavigator, new object[] { error, warnings, successes, label } ) );
         m_FeedbackService.DefaultContext.TitleMultiLanguageString = null;
      }

      /// <summary>
      /// Picks one message by severity: any error wins, then any warning, otherwise the success
      /// message, which is also used when every count is zero. The argument array shrinks with the
      /// case: errors send error, warnings, successes and the label; warnings drop error; success
      /// keeps only successes and the label. For example, 0 errors, 2 warnings and 5 successes log
      /// warningMessageId with 2, 5 and the label.
      /// </summary>
      protected void DisplayEndDialog( VciPersistentLogger vciLogger, Type creatorType, string serviceId, string title, string successMessageId, string errorMessageId, string warningMessageId)
      {
         if (vciLogger == null)
         {
            throw new ArgumentNullException(nameof(vciLogger));
         }

         ILocationNavigator locationNavigator;
         MessageCellUILinkLabel label;
         if (!TryGetLocationNavigatorAndLabel( vciLogger, out locationNavigator, out label ))
         {
            return;
         }

         int successes;
         int warnings;
         int error;

         // The out order here is error, successes, warnings, which differs from the order the
         // values take in the message arrays below.
         GetLogStatistics( vciLogger, out error, out successes, out warnings );

         m_FeedbackService.DefaultContext.TitleMultiLanguageString = new MultiLanguageString( title, creatorType );
         if ( error > 0 )
         {
            m_FeedbackService.DefaultContext.Log( serviceId, errorMessageId, DisplayStrategy.QuickInfo, new MessageCellParameters( locationNavigator, new object[] { error, warnings, successes, label } ) );
            m_FeedbackService.DefaultContext.Log( serviceId, errorMessageId, DisplayStrategy.LogInfo, new MessageCellParameters( locationNavigator, new object[] { error, warnings, successes, label } ) );
         }
         else if ( warnings > 0 )
         {
            m_FeedbackService.DefaultContext.Log( serviceId, warningMessageId, DisplayStrategy.QuickInfo, new MessageCellParameters( locationNavigator, new object[] { warnings, successes, label } ) );
            m_FeedbackService.DefaultContext.Log( serviceId, warningMessageId, DisplayStrategy.LogInfo, new MessageCellParameters( locationNavigator, new object[] { warnings, successes, label } ) );
         }
         else
         {
            m_FeedbackService.DefaultContext.Log( serviceId, successMessageId, DisplayStrategy.QuickInfo, new MessageCellParameters( locationNavigator, new object[] { successes, label } ) );
            m_FeedbackService.DefaultContext.Log( serviceId, successMessageId, DisplayStrategy.LogInfo, new MessageCellParameters( locationNavigator, new object[] { successes, label } ) );
         }

         m_FeedbackService.DefaultContext.TitleMultiLanguageString = null;
      }

      /// <summary>
      /// Messages is copied to an array once so all three Count passes read the same snapshot;
      /// messages of any other notification type fall into none of the three counts.
      /// </summary>
      protected void GetLogStatistics( VciPersistentLogger vciLogger, out int error, out int successes, out int warnings )
      {
         IVciLogMessage[] messages = vciLogger.Messages.ToArray();

         error = messages.Count( message => message.NotificationType == NotificationType.Error );
         warnings = messages.Count( message => message.NotificationType == NotificationType.Warning );
         successes = messages.Count( message => message.NotificationType == NotificationType.Success );
      }

      /// <summary>
      /// Wraps the readable log in a navigator and builds the link label over that same navigator,
      /// so the label in the message leads to the log. On a null log both outputs are null and the
      /// result is false.
      /// </summary>
      protected bool TryGetLocationNavigatorAndLabel( VciPersistentLogger vciLogger, out ILocationNavigator locationNavigator, out MessageCellUILinkLabel label )
      {
         var log = vciLogger.GetReadableLog();
         if (log != null)
         {
            locationNavigator = new ReadableLogLocationNavigator( log );
            IMessageCellUILinkLabelDataContainer dataContainer = new MessageCellUIPersistentLogLinkLabelDataContainer( locationNavigator );
            label = new MessageCellUILinkLabel( dataContainer );
            return true;
         }

         locationNavigator = null;
         label = null;
         return false;
      }
   }

   /// <summary>
   /// Variant whose end dialog also reports entries of type AlreadyLinked and separates an outcome
   /// with no errors, warnings or successes into its own info message.
   /// </summary>
   internal abstract class VciViewModelCommandBaseWithEndDialogExtended<TCommandData> : VciViewModelCommandBase<TCommandData> where TCommandData : ICommandData
   {
      /// <summary>
      /// Holds its own reference to the same feedback service because the base class's field is
      /// private.
      /// </summary>
      private IFeedbackService m_feedbackService;
      protected VciViewModelCommandBaseWithEndDialogExtended(TCommandData commandData, IFeedbackService feedbackService) : base (commandData, feedbackService)
      {
         m_feedbackService = feedbackService;
      }

      /// <summary>
      /// Forwards to the base method unchanged; the already-linked count is not part of the
      /// cancellation message.
      /// </summary>
      protected void DisplayCancellationDialog( VciPersistentLogger vciLogger, Type creatorType, string serviceId, string title, string messageId )
      {
         base.DisplayCancellationDialog( vciLogger, creatorType, serviceId, title, messageId);
      }

      /// <summary>
      /// AlreadyLinked is counted by enumerating vciLogger.Messages again, separately from the
      /// snapshot the three-count overload takes.
      /// </summary>
      protected void GetLogStatistics( VciPersistentLogger vciLogger, out int error, out int successes, out int warnings , out int alreadyLinked )
      {
         GetLogStatistics( vciLogger, out error, out successes, out warnings );
         alreadyLinked = vciLogger.Messages.Count( message => message.NotificationType == NotificationType.AlreadyLinked );
      }

      /// <summary>
      /// Overload with an extra info message id; the order is error, then warning, then success,
      /// then info. Every array carries alreadyLinked just before the label. For example, 0 errors,
      /// 0 warnings, 0 successes and 3 already-linked entries log infoMessageId with 0, 3 and the
      /// label.
      /// </summary>
      protected void DisplayEndDialog( VciPersistentLogger vciLogger, Type creatorType, string serviceId, string title, string successMessageId, string errorMessageId, string warningMessageId, string infoMessageId)
      {
         if (vciLogger == null)
         {
            throw new ArgumentNullException(nameof(vciLogger));
         }

         ILocationNavigator locationNavigator;
         MessageCellUILinkLabel label;
         if (!TryGetLocationNavigatorAndLabel( vciLogger, out locationNavigator, out label ))
         {
            return;
         }

         int successes;
         int warnings;
         int error;
         int alreadyLinked;
         GetLogStatistics( vciLogger, out error, out successes, out warnings , out alreadyLinked);

         m_feedbackService.DefaultContext.TitleMultiLanguageString = new MultiLanguageString( title, creatorType );
         if ( error > 0 )
         {
            m_feedbackService.DefaultContext.Log( serviceId, errorMessageId, DisplayStrategy.QuickInfo, new MessageCellParameters( locationNavigator, new object[] { error, warnings, successes,alreadyLinked, label } ) );
            m_feedbackService.DefaultContext.Log( serviceId, errorMessageId, DisplayStrategy.LogInfo, new MessageCellParameters( locationNavigator, new object[] { error, warnings, successes,alreadyLinked, label } ) );
         }
         else if ( warnings > 0 )
         {
            m_feedbackService.DefaultContext.Log( serviceId, warningMessageId, DisplayStrategy.QuickInfo, new MessageCellParameters( locationNavigator, new object[] { warnings, successes, alreadyLinked, label } ) );
            m_feedbackService.DefaultContext.Log( serviceId, warningMessageId, DisplayStrategy.LogInfo, new MessageCellParameters( locationNavigator, new object[] { warnings, successes, alreadyLinked, label } ) );
         }
         else if ( successes > 0 )
         {
            m_feedbackService.DefaultContext.Log( serviceId, successMessageId, DisplayStrategy.QuickInfo, new MessageCellParameters( locationNavigator, new object[] { successes, alreadyLinked, label } ) );
            m_feedbackService.DefaultContext.Log( serviceId, successMessageId, DisplayStrategy.LogInfo, new MessageCellParameters( locationNavigator, new object[] { successes, alreadyLinked, label } ) );       
         }
         else
         {
            // Reached when errors, warnings and successes are all zero, so successes is always 0
            // here, yet it is still sent to keep the same argument shape as the success case.
            m_feedbackService.DefaultContext.Log( serviceId, infoMessageId, DisplayStrategy.QuickInfo, new MessageCellParameters( locationNavigator, new object[] { successes, alreadyLinked, label } ) );
            m_feedbackService.DefaultContext.Log( serviceId, infoMessageId, DisplayStrategy.LogInfo, new MessageCellParameters( locationNavigator, new object[] { successes, alreadyLinked, label } ) );
         }

         m_feedbackService.DefaultContext.TitleMultiLanguageString = null;
      }

   }

}
