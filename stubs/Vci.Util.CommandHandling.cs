// Stand-in for the host program (Siemens.Automation.Vci.Util.CommandHandling), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.CommonServices.PersistentLogging;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.Vci.Util.BusinessLogic;

namespace Siemens.Automation.Vci.Util.CommandHandling
{
    public interface ICommandLogicFactory
    {
        ICommandLogic CreateLogic(ICommand command);
    }

    public abstract class CommandLogicBase<TCommandData> : ICommandLogic where TCommandData : ICommandData
    {
        protected CommandLogicBase(TCommandData commandData)
        {
            CommandData = commandData;
        }

        protected TCommandData CommandData { get; }

        protected abstract bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate);

        public virtual CommandResult Execute()
        {
            return new CommandResult(CommandReturnCodes.OK);
        }

        public abstract MultiLanguageString GetDescription();

        bool ICommandLogic.UpdateCommandUi(ICommandUIUpdate update)
        {
            return OnUpdateCommandUi(update);
        }
    }

    public abstract class CommandLogicFactoryBase : ICommandLogicFactory
    {
        private readonly Dictionary<Func<ICommand, bool>, Func<ICommand, ICommandLogic>> m_Factories;

        protected CommandLogicFactoryBase(Dictionary<Func<ICommand, bool>, Func<ICommand, ICommandLogic>> commandLogicFactories)
        {
            m_Factories = commandLogicFactories ?? new Dictionary<Func<ICommand, bool>, Func<ICommand, ICommandLogic>>();
        }

        public ICommandLogic CreateLogic(ICommand command)
        {
            if (command == null)
            {
                return null;
            }
            foreach (KeyValuePair<Func<ICommand, bool>, Func<ICommand, ICommandLogic>> entry in m_Factories)
            {
                if (entry.Key(command))
                {
                    return entry.Value(command);
                }
            }
            return null;
        }
    }

    public abstract class CommandHandlerBase : BusinessLogicDlcBase, ICommandHandler
    {
        private ICommandLogicFactory m_Factory;

        protected abstract ICommandLogicFactory CreateCommandLogicFactory(CommonServiceLoader commonServiceLoader);

        public ICommandLogic CreateLogic(ICommand command)
        {
            if (m_Factory == null)
            {
                m_Factory = CreateCommandLogicFactory(new CommonServiceLoader(WorkingContext ?? Siemens.Automation.Basics.WorkingContext.Current));
            }
            return m_Factory?.CreateLogic(command);
        }
    }

    public class CommonServiceLoader
    {
        private readonly IWorkingContext m_WorkingContext;

        public CommonServiceLoader(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext ?? WorkingContext.Current;
        }

        public ICommandProcessor LoadCommandProcessor()
        {
            return m_WorkingContext?.DlcResolver.Get<ICommandProcessor>();
        }

        public ILogCreator LoadLogCreator()
        {
            return m_WorkingContext?.DlcResolver.Get<ILogCreator>();
        }

        public IFeedbackService LoadFeedbackService()
        {
            return m_WorkingContext?.DlcResolver.Get<IFeedbackService>();
        }

        public IProgressService LoadProgressService()
        {
            return m_WorkingContext?.DlcResolver.Get<IProgressService>();
        }

        public ILogListProvider LoadLogListProvider()
        {
            return m_WorkingContext?.DlcManager.Load("Siemens.Automation.CommonServices.PersistentLogging.LogListProvider") as ILogListProvider
                ?? m_WorkingContext?.DlcResolver.Get<ILogListProvider>();
        }

        public IBulkService LoadBulkService()
        {
            return m_WorkingContext?.DlcManager.Load("Siemens.Automation.Basics.BulkService", false) as IBulkService ?? NullBulkService.Instance;
        }
    }
}
