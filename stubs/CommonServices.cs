// Stand-in for the host program (Siemens.Automation.CommonServices), not the real host: a small working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;

namespace Siemens.Automation.CommonServices
{
    // The callers compare across spellings: every success spelling is one value, every failure
    // spelling is one value (a cancelled business-logic command comes back as Failed and is
    // recognised under Failed, ERROR_EXCEPTION_ACCEPTED and RecoverableError alike).
    public enum CommandReturnCodes
    {
        OK = 0,
        Ok = OK,
        Success = OK,
        Failed = 1,
        Fail = Failed,
        Error = Failed,
        ERROR_EXCEPTION_ACCEPTED = Failed,
        RecoverableError = Failed,
        Canceled = 2,
        UserInteractionCanceled = Canceled,
        NOT_AVAILABLE = 3
    }

    public class CommandResult
    {
        public CommandResult()
        {
        }

        public CommandResult(CommandReturnCodes returnCode)
        {
            ReturnCode = returnCode;
        }

        public CommandResult(CommandReturnCodes returnCode, object returnValue)
        {
            ReturnCode = returnCode;
            ReturnValue = returnValue;
        }

        public CommandResult(CommandReturnCodes returnCode, object returnValue, Exception exception)
        {
            ReturnCode = returnCode;
            ReturnValue = returnValue;
            Exception = exception;
        }

        public CommandReturnCodes ReturnCode { get; set; }

        public object ReturnValue { get; set; }

        public Exception Exception { get; set; }

        public override string ToString()
        {
            var code = ReturnCode == CommandReturnCodes.OK ? "OK"
                : ReturnCode == CommandReturnCodes.Failed ? "Failed"
                : ReturnCode == CommandReturnCodes.Canceled ? "Canceled" : "NOT_AVAILABLE";
            return code + (Exception != null ? " (" + Exception.Message + ")" : "");
        }
    }

    public interface ICommand
    {
        string CommandID { get; }

        IEnumerable CommandObjects { get; }
    }

    public interface ICommandUIUpdate
    {
        bool Enabled { get; set; }
    }

    public interface ICommandLogic
    {
        CommandResult Execute();

        bool UpdateCommandUi(ICommandUIUpdate update);
    }

    // Returns null when the command is not the handler's.
    public interface ICommandHandler
    {
        ICommandLogic CreateLogic(ICommand command);
    }

    public interface ICommandProcessor
    {
        void AddHandler(ICommandHandler handler);

        bool UpdateUI(ICommand command, ICommandUIUpdate update);

        CommandResult Execute(ICommand command);

        CommandResult ExecuteCallerHandlesReturnedException(ICommand command);
    }

    public interface IGenericBrowser
    {
        void InitBrowser(string browserId);

        void DefineViewScope(string viewScope);

        bool IsLeaf(IBrowsable browsable);

        IBrowsableCollection GetChildren(IBrowsable browsable, BrowsableCollectionBehavior behavior);
    }

    public interface IFeedbackService
    {
        FeedbackService.IFeedbackContext DefaultContext { get; }
    }

    public interface IMessageCell
    {
    }

    public interface ILocationNavigator
    {
        void Goto(IWorkingContext workingContext, IMessageCell messageCell);
    }

    public interface IMessageCellUILinkLabelDataContainer
    {
        MultiLanguageString MultiLanguageText { get; }

        Action LinkClickedCallback { get; }
    }

    public class MessageCellUILinkLabel
    {
        public MessageCellUILinkLabel(IMessageCellUILinkLabelDataContainer dataContainer)
        {
            DataContainer = dataContainer;
        }

        public IMessageCellUILinkLabelDataContainer DataContainer { get; }

        public override string ToString()
        {
            return DataContainer?.MultiLanguageText?.ToString() ?? "";
        }
    }

    public interface IReplaceCommandObject
    {
        object ReplaceCommandObject(object originalCommandObject, string commandId, NameObjectCollection arguments);
    }
}
