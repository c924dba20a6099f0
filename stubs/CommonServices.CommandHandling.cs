// Stand-in for the host program (Siemens.Automation.CommonServices command handling), not the real host: a small working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.FrameApplication;

namespace Siemens.Automation.CommonServices.CommandHandling
{
    public interface ICommandData
    {
    }

    // An ICommandData travels as new Command(id, data); id = the data type's public static CommandId, else its FullName.
    public static class CommandDataExtensions
    {
        public static ICommand ToCommand(this ICommandData commandData)
        {
            if (commandData == null)
            {
                throw new ArgumentNullException(nameof(commandData));
            }
            return new Command(GetCommandId(commandData.GetType()), commandData);
        }

        public static string GetCommandId(Type commandDataType)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var property = commandDataType.GetProperty("CommandId", flags);
            if (property != null && property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0)
            {
                return (string)property.GetValue(null);
            }
            var field = commandDataType.GetField("CommandId", flags);
            if (field != null && field.FieldType == typeof(string))
            {
                return (string)field.GetValue(null);
            }
            return commandDataType.FullName;
        }

        public static CommandResult Execute(this ICommandData commandData, ICommandProcessor commandProcessor)
        {
            return commandProcessor.Execute(commandData.ToCommand());
        }

        public static CommandResult ExecuteCallerHandlesReturnedException(this ICommandData commandData, ICommandProcessor commandProcessor)
        {
            return commandProcessor.ExecuteCallerHandlesReturnedException(commandData.ToCommand());
        }

        public static bool UpdateUI(this ICommandData commandData, ICommandProcessor commandProcessor, ICommandUIUpdate commandUIUpdate)
        {
            return commandProcessor.UpdateUI(commandData.ToCommand(), commandUIUpdate);
        }
    }
}

namespace Siemens.Automation.CommonServices
{
    public class Command : ICommand
    {
        private readonly object[] m_CommandObjects;

        public Command(string commandId, params object[] commandObjects)
        {
            CommandID = commandId;
            m_CommandObjects = commandObjects ?? new object[0];
        }

        public string CommandID { get; }

        public IEnumerable CommandObjects => m_CommandObjects;

        public override string ToString()
        {
            return CommandID;
        }
    }

    public class CommandUIUpdate : ICommandUIUpdate, ICommandUIUpdateData
    {
        public bool Enabled { get; set; } = true;

        public IPropertyContainer PropertyContainer { get; set; }

        public string PropertyName { get; set; }
    }

    public class CommandProcessor : ICommandProcessor
    {
        private readonly List<ICommandHandler> m_Handlers = new List<ICommandHandler>();

        public void AddHandler(ICommandHandler handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }
            m_Handlers.Add(handler);
        }

        public bool UpdateUI(ICommand command, ICommandUIUpdate update)
        {
            var logic = FindLogic(command);
            if (logic == null)
            {
                update.Enabled = false;
                return false;
            }
            logic.UpdateCommandUi(update);
            return update.Enabled;
        }

        public CommandResult Execute(ICommand command)
        {
            var logic = FindLogic(command);
            if (logic == null)
            {
                return new CommandResult(CommandReturnCodes.NOT_AVAILABLE);
            }
            var update = new CommandUIUpdate();
            logic.UpdateCommandUi(update);
            if (!update.Enabled)
            {
                return new CommandResult(CommandReturnCodes.NOT_AVAILABLE);
            }
            return logic.Execute() ?? new CommandResult(CommandReturnCodes.OK);
        }

        public CommandResult ExecuteCallerHandlesReturnedException(ICommand command)
        {
            try
            {
                return Execute(command);
            }
            catch (Exception ex)
            {
                return new CommandResult { ReturnCode = CommandReturnCodes.Failed, Exception = ex };
            }
        }

        private ICommandLogic FindLogic(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            foreach (var handler in m_Handlers.ToArray())
            {
                var logic = handler.CreateLogic(command);
                if (logic != null)
                {
                    return logic;
                }
            }
            return null;
        }
    }
}
