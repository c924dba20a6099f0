// Stand-in for the host program (Siemens.Automation.CommonServices.FeedbackService, .PersistentLogging, .ProgressService, .SettingsService, .CommonObjectIdService.Provider), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;

namespace Siemens.Automation.CommonServices.FeedbackService
{
    public enum DisplayStrategy
    {
        QuickInfo,
        LogInfo
    }

    public class MessageCellParameters
    {
        public MessageCellParameters(ILocationNavigator locationNavigator, object[] parameters)
        {
            Parameters = parameters ?? new object[0];
        }

        public object[] Parameters { get; }
    }

    public interface IFeedbackContext
    {
        MultiLanguageString TitleMultiLanguageString { get; set; }

        void Log(string serviceId, string messageId, DisplayStrategy displayStrategy, MessageCellParameters parameters);
    }

    // A LogInfo entry lands in Entries and is printed; a QuickInfo (the transient pop-up) is dropped.
    public class FeedbackContext : IFeedbackContext
    {
        public MultiLanguageString TitleMultiLanguageString { get; set; }

        public List<string> Entries { get; } = new List<string>();

        public void Log(string serviceId, string messageId, DisplayStrategy displayStrategy, MessageCellParameters parameters)
        {
            var args = parameters?.Parameters ?? new object[0];
            var text = "[" + (TitleMultiLanguageString?.ToString() ?? serviceId) + "] " + messageId
                + (args.Length > 0 ? " " + string.Join(" ", args.Select(a => a?.ToString() ?? "")) : "");
            if (displayStrategy == DisplayStrategy.QuickInfo)
            {
                return;
            }
            Entries.Add(text);
            Console.WriteLine(text);
        }
    }

    public class FeedbackService : IFeedbackService, IDlc
    {
        private readonly FeedbackContext m_DefaultContext = new FeedbackContext();

        public IFeedbackContext DefaultContext => m_DefaultContext;

        public List<string> Entries => m_DefaultContext.Entries;
    }
}

namespace Siemens.Automation.CommonServices.PersistentLogging
{
    public interface IReadableLog
    {
        string Name { get; }

        IList<string> Lines { get; }
    }

    public class ReadableLog : IReadableLog
    {
        public ReadableLog(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IList<string> Lines { get; } = new List<string>();

        public override string ToString()
        {
            return Name;
        }
    }

    public interface ILogCreator
    {
        IReadableLog CreateLog(string logName);
    }

    public interface ILogListProvider
    {
        IList<IReadableLog> Logs { get; }

        void AddLog(IReadableLog log);
    }

    public class LogCreator : ILogCreator, IDlc
    {
        public IReadableLog CreateLog(string logName)
        {
            return new ReadableLog(logName);
        }
    }

    public class LogListProvider : ILogListProvider, IDlc
    {
        public IList<IReadableLog> Logs { get; } = new List<IReadableLog>();

        public void AddLog(IReadableLog log)
        {
            if (log != null && !Logs.Contains(log))
            {
                Logs.Add(log);
            }
        }
    }

    // Goto "opens" the log: prints its name and lines.
    public class ReadableLogLocationNavigator : ILocationNavigator
    {
        public ReadableLogLocationNavigator(IReadableLog log)
        {
            Log = log;
        }

        public IReadableLog Log { get; }

        public void Goto(IWorkingContext workingContext, IMessageCell messageCell)
        {
            Console.WriteLine("Log " + Log?.Name + ":");
            foreach (var line in Log?.Lines ?? new List<string>())
            {
                Console.WriteLine("  " + line);
            }
        }
    }
}

namespace Siemens.Automation.CommonServices.ProgressService
{
    public interface IProgressService
    {
    }

    public class ProgressService : IProgressService, IDlc
    {
    }
}

namespace Siemens.Automation.CommonServices.SettingsService
{
    public interface ISettingsService
    {
        void SetValue(string path, object value);

        object GetValue(string path);
    }

    public class SettingsService : ISettingsService, IDlc
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public void SetValue(string path, object value)
        {
            m_Values[path] = value;
        }

        public object GetValue(string path)
        {
            object value;
            return m_Values.TryGetValue(path, out value) ? value : null;
        }
    }
}

namespace Siemens.Automation.CommonServices.CommonObjectIdService.Provider
{
    public interface ICommonObjectIdWriter
    {
        void WriteString(string value);
    }

    public interface IStrongCommonObjectIdSupport
    {
        string ResolverDlcId { get; }

        object WriteId(object commonObject, ICommonObjectIdWriter writer);

        object WriteRelativeId(object commonObject, ICommonObjectIdWriter writer, object baseObject);
    }
}
