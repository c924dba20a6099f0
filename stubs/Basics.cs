// Stand-in for the host program (Siemens.Automation.Basics), not the real host: a small working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Siemens.Automation.Basics
{
    public interface IDlc
    {
    }

    public interface IAttachableDlc
    {
        void Attach(IWorkingContext workingContext);
    }

    public interface INavigable
    {
    }

    public class DlcLoadFilter
    {
        public string[] InterfaceIds { get; set; }
    }

    public interface IDlcManager
    {
        IDlc[] Load(DlcLoadFilter filter);
        IDlc Load(string dlcId);
        IDlc Load(string dlcId, bool throwIfNotFound);
    }

    public interface IDlcResolver
    {
        T Get<T>();
        T Get<T>(string dlcId);
    }

    public interface IWorkingContext
    {
        IDlcResolver DlcResolver { get; }
        IDlcManager DlcManager { get; }
    }

    public interface IWorkingContextProvider
    {
        IWorkingContext WorkingContext { get; }
    }

    public interface IBulkService
    {
        event EventHandler BulkOperationStarted;
        event EventHandler BulkOperationFinished;
        void StartBulkOperation();
        void StopBulkOperation();
    }

    /// <summary>Nesting bulk service: Started on the first Start, Finished on the matching last Stop.</summary>
    public class BulkService : IBulkService, IDlc
    {
        private int m_Depth;

        public event EventHandler BulkOperationStarted;
        public event EventHandler BulkOperationFinished;

        public void StartBulkOperation()
        {
            if (m_Depth++ == 0)
            {
                BulkOperationStarted?.Invoke(this, EventArgs.Empty);
            }
        }

        public void StopBulkOperation()
        {
            if (m_Depth == 0)
            {
                return;
            }
            if (--m_Depth == 0)
            {
                BulkOperationFinished?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public sealed class NullBulkService : IBulkService
    {
        public static IBulkService Instance { get; } = new NullBulkService();

        private NullBulkService()
        {
        }

        public event EventHandler BulkOperationStarted { add { } remove { } }
        public event EventHandler BulkOperationFinished { add { } remove { } }

        public void StartBulkOperation()
        {
        }

        public void StopBulkOperation()
        {
        }
    }

    public sealed class BulkOperationWatcher : IDisposable
    {
        private readonly IBulkService m_BulkService;
        private readonly Action m_Started;
        private readonly Action m_Finished;
        private bool m_Disposed;

        public BulkOperationWatcher(IBulkService bulkService, Action onBulkOperationStarted, Action onBulkOperationFinished)
        {
            m_BulkService = bulkService ?? throw new ArgumentNullException(nameof(bulkService));
            m_Started = onBulkOperationStarted;
            m_Finished = onBulkOperationFinished;
            m_BulkService.BulkOperationStarted += OnStarted;
            m_BulkService.BulkOperationFinished += OnFinished;
        }

        private void OnStarted(object sender, EventArgs e)
        {
            m_Started?.Invoke();
        }

        private void OnFinished(object sender, EventArgs e)
        {
            m_Finished?.Invoke();
        }

        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
            m_BulkService.BulkOperationStarted -= OnStarted;
            m_BulkService.BulkOperationFinished -= OnFinished;
        }
    }

    public class CancelOperationException : Exception
    {
        public CancelOperationException()
            : base("The operation was cancelled.")
        {
        }

        public CancelOperationException(string message)
            : base(message)
        {
        }
    }

    public class UserException : Exception
    {
        public UserException(string serviceId, string messageId, params MultilingualText[] arguments)
            : base(messageId + (arguments != null && arguments.Length > 0 ? ": " + string.Join(", ", arguments.Select(a => a?.ToString())) : string.Empty))
        {
        }
    }

    public class ImageResource
    {
        public ImageResource(string name = null)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name ?? string.Empty;
    }

    public class NameObjectCollection : Dictionary<string, object>
    {
    }

    internal static class ResourceTexts
    {
        private static readonly Dictionary<Assembly, ResourceManager> s_Managers = new Dictionary<Assembly, ResourceManager>();

        /// <summary>Looks "TypeName.id" and then "id" up in "&lt;assembly&gt;.Strings"; null when missing.</summary>
        public static string Find(string resourceId, Type ownerType)
        {
            if (resourceId == null || ownerType == null)
            {
                return null;
            }
            ResourceManager manager;
            lock (s_Managers)
            {
                var assembly = ownerType.Assembly;
                if (!s_Managers.TryGetValue(assembly, out manager))
                {
                    manager = new ResourceManager(assembly.GetName().Name + ".Strings", assembly);
                    s_Managers[assembly] = manager;
                }
            }
            try
            {
                return manager.GetString(ownerType.Name + "." + resourceId) ?? manager.GetString(resourceId);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        public static string Format(string text, object[] arguments)
        {
            if (arguments == null || arguments.Length == 0)
            {
                return text;
            }
            try
            {
                return string.Format(text, arguments.Select(a => (object)a?.ToString()).ToArray());
            }
            catch (FormatException)
            {
                return text + " " + string.Join(" ", arguments);
            }
        }
    }

    public class MultilingualText
    {
        private readonly string m_Text;

        public MultilingualText(string text)
        {
            m_Text = text ?? string.Empty;
        }

        public override string ToString() => m_Text;

        public static explicit operator MultilingualText(string text) => new MultilingualText(text);

        public static explicit operator MultiLanguageString(MultilingualText text) => text == null ? null : new MultiLanguageString(text.ToString());
    }

    public static class MultilingualTextFactory
    {
        public static MultilingualText CreateResourceBased(string resourceId, Type resourceOwnerType, params object[] arguments)
        {
            var text = ResourceTexts.Find(resourceId, resourceOwnerType) ?? resourceId;
            return new MultilingualText(ResourceTexts.Format(text, arguments));
        }

        public static MultilingualText CreateResourceBasedOrFail(string resourceId, Type resourceOwnerType, params MultilingualText[] arguments)
        {
            var text = ResourceTexts.Find(resourceId, resourceOwnerType);
            if (text == null)
            {
                throw new MissingManifestResourceException(
                    "No text '" + resourceId + "' for " + resourceOwnerType?.FullName + " in the assembly's Strings resources.");
            }
            return new MultilingualText(ResourceTexts.Format(text, arguments));
        }

        public static MultilingualText CreateStringBased(string text) => new MultilingualText(text);
    }

    public class MultiLanguageString
    {
        private readonly string m_Text;

        public MultiLanguageString(string text)
        {
            m_Text = text ?? string.Empty;
        }

        public MultiLanguageString(string resourceId, Type resourceOwnerType)
        {
            m_Text = ResourceTexts.Find(resourceId, resourceOwnerType) ?? resourceId ?? string.Empty;
        }

        public override string ToString() => m_Text;

        public override bool Equals(object obj) => obj is MultiLanguageString other && other.m_Text == m_Text;

        public override int GetHashCode() => m_Text.GetHashCode();

        public static implicit operator MultiLanguageString(string text) => text == null ? null : new MultiLanguageString(text);
    }

    public static class ServiceProviderHelper
    {
        public static T AccessService<T>(this object serviceProvider)
        {
            return serviceProvider is IServiceProvider provider && provider.GetService(typeof(T)) is T service ? service : default(T);
        }

        public static object AccessService(this object serviceProvider, Type serviceType)
        {
            return (serviceProvider as IServiceProvider)?.GetService(serviceType);
        }
    }

    public static class WorkingContext
    {
        /// <summary>The one working context of the stand-in host (set by StandInWorkingContext's constructor).</summary>
        public static IWorkingContext Current { get; set; }

        public static IWorkingContext ApplicationWorkingContextInBusinessLogic => Current;

        public static IWorkingContext FindWorkingContextForGivenObjects(IEnumerable objects) => Current;
    }

    /// <summary>The DLC table of the stand-in: both the IDlcManager and the IDlcResolver of a working context.</summary>
    public class DlcRegistry : IDlcManager, IDlcResolver
    {
        private readonly IWorkingContext m_WorkingContext;
        private readonly List<Entry> m_Entries = new List<Entry>();

        public DlcRegistry(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
        }

        public void Register(string dlcId, object dlc, params string[] interfaceIds)
        {
            if (dlc == null)
            {
                throw new ArgumentNullException(nameof(dlc));
            }
            dlcId = dlcId ?? dlc.GetType().FullName;
            m_Entries.RemoveAll(e => e.Id == dlcId);
            m_Entries.Add(new Entry(dlcId, dlc, interfaceIds ?? new string[0]));
        }

        public void Attach(string dlcId, object dlc, params string[] interfaceIds)
        {
            Register(dlcId, dlc, interfaceIds);
            (dlc as IAttachableDlc)?.Attach(m_WorkingContext);
        }

        public IEnumerable<object> RegisteredObjects => m_Entries.Select(e => e.Dlc);

        public T Get<T>()
        {
            foreach (var entry in m_Entries)
            {
                if (entry.Dlc is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T Get<T>(string dlcId)
        {
            var entry = m_Entries.FirstOrDefault(e => e.Id == dlcId);
            return entry != null && entry.Dlc is T t ? t : default(T);
        }

        public IDlc[] Load(DlcLoadFilter filter)
        {
            var ids = filter?.InterfaceIds ?? new string[0];
            return m_Entries
                .Where(e => e.Dlc is IDlc && (e.InterfaceIds.Any(ids.Contains)
                    || e.Dlc.GetType().GetInterfaces().Any(i => ids.Contains(i.FullName))))
                .Select(e => (IDlc)e.Dlc)
                .ToArray();
        }

        public IDlc Load(string dlcId) => Load(dlcId, false);

        public IDlc Load(string dlcId, bool throwIfNotFound)
        {
            var dlc = m_Entries.FirstOrDefault(e => e.Id == dlcId)?.Dlc as IDlc;
            if (dlc == null && throwIfNotFound)
            {
                throw new InvalidOperationException("DLC '" + dlcId + "' is not registered.");
            }
            return dlc;
        }

        private sealed class Entry
        {
            public Entry(string id, object dlc, string[] interfaceIds)
            {
                Id = id;
                Dlc = dlc;
                InterfaceIds = interfaceIds;
            }

            public string Id { get; }
            public object Dlc { get; }
            public string[] InterfaceIds { get; }
        }
    }

    public class StandInWorkingContext : IWorkingContext, IWorkingContextProvider, IServiceProvider
    {
        public StandInWorkingContext()
        {
            Dlcs = new DlcRegistry(this);
            WorkingContext.Current = this;
        }

        public DlcRegistry Dlcs { get; }
        public IDlcResolver DlcResolver => Dlcs;
        public IDlcManager DlcManager => Dlcs;

        IWorkingContext IWorkingContextProvider.WorkingContext => this;

        public object GetService(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }
            return Dlcs.RegisteredObjects.FirstOrDefault(serviceType.IsInstanceOfType);
        }
    }
}
