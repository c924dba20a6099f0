// Stand-in for the host program (Siemens.Automation.CommonServices.ClipboardService), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;

namespace Siemens.Automation.CommonServices.ClipboardService
{
    public enum ClipboardObjectRoles
    {
        Original,
        Source
    }

    public interface IClipboardFormattable
    {
        string ObjectResolver { get; }

        string Type { get; }

        void Render(XmlWriter objectDescription);
    }

    public interface IClipboardTypeDescriptor
    {
        string TypeName { get; }
    }

    public interface IObjectResolver
    {
        object ResolveObject(IWorkingContext workingContext, XmlReader objectDescription, IClipboardTypeDescriptor clipboardType);

        object ResolveObject(IWorkingContext workingContext, IClipboardFormattable sourceObject, IClipboardTypeDescriptor clipboardType);
    }

    public interface IFormatterCache
    {
        object GetWritableFormatter(Type formatterType);
    }

    public interface IIndependentFormatter
    {
        void Add(IClipboardFormattable formattable, ClipboardObjectRoles role, object context);
    }

    public interface IClipboardSource
    {
        bool CanCut { get; }

        bool CanCopy { get; }

        void ProvideCopyData(IFormatterCache formatterCache, bool byRef);

        void ProvideCutData(IFormatterCache formatterCache, bool byRef);

        DragDropEffects DoBeginDrag(IFormatterCache formatterCache);
    }

    public interface IClipboardTarget
    {
        void DoPasteUpdateUI(ICommand command, ICommandUIUpdate updateUI);

        CommandResult DoPasteExecute(ICommand command);

        void DoDragDrop(object targetObject, object alternateTargetObject, DragEventArgs dragEventArgs, IFormatterCache formatterCache,
            PasteBehaviour pasteBehaviour, MouseButton mouseButton, IViewDescription viewDescription);

        void DoDragOver(object targetObject, object alternateTargetObject, DragEventArgs dragEventArgs, IFormatterCache formatterCache,
            PasteBehaviour pasteBehaviour, MouseButton mouseButton, IViewDescription viewDescription);
    }

    public interface IClipboardService
    {
        IClipboardTarget DefaultClipboardTarget { get; }
    }

    public interface ITargetClipboardObject
    {
        object RealObject { get; }
    }

    public interface IDestinationFormatter
    {
        IList<ITargetClipboardObject> GetClipboardObjects();
    }

    public interface IClipboardUtility : IDisposable
    {
        IDestinationFormatter Formatter { get; }
    }

    public interface IViewDescription
    {
    }

    public enum MouseButton
    {
        None,
        Left
    }

    public enum PasteBehaviour
    {
        Default
    }

    public interface IObjectScopeProvider
    {
        bool IsScopeRoot { get; }

        ObjectScope Scope { get; }

        ObjectScopePath ScopePath { get; }
    }

    public class ObjectScope
    {
        public ObjectScope(string scopeType, string scopeId)
        {
            ScopeType = scopeType;
            ScopeId = scopeId;
        }

        public string ScopeType { get; }

        public string ScopeId { get; }

        public override string ToString()
        {
            return ScopeType + ":" + ScopeId;
        }
    }

    public class ObjectScopePath
    {
        private readonly List<ObjectScope> m_Scopes = new List<ObjectScope>();

        public ObjectScopePath()
        {
        }

        public ObjectScopePath(ObjectScopePath other)
        {
            if (other != null)
            {
                m_Scopes.AddRange(other.m_Scopes);
            }
        }

        public void Add(ObjectScope scope)
        {
            m_Scopes.Add(scope);
        }

        public override string ToString()
        {
            return string.Join("/", m_Scopes);
        }
    }

    public class ClipboardTypeDescriptor : IClipboardTypeDescriptor
    {
        public ClipboardTypeDescriptor(string typeName)
        {
            TypeName = typeName;
        }

        public string TypeName { get; }
    }

    // Holds what a drag source offers; it is its own IIndependentFormatter.
    public class FormatterCache : IFormatterCache, IIndependentFormatter
    {
        private readonly List<IClipboardFormattable> m_Formattables = new List<IClipboardFormattable>();

        public IClipboardFormattable[] Formattables => m_Formattables.ToArray();

        public object GetWritableFormatter(Type formatterType)
        {
            return formatterType != null && formatterType.IsInstanceOfType(this) ? this : null;
        }

        public void Add(IClipboardFormattable formattable, ClipboardObjectRoles role, object context)
        {
            if (formattable != null)
            {
                m_Formattables.Add(formattable);
            }
        }
    }

    // Turns a drop into the command registered for (source clipboard type, target browsable type name).
    public class DefaultClipboardTarget : IClipboardTarget
    {
        private readonly Dictionary<Tuple<string, string>, string> m_DropCommands = new Dictionary<Tuple<string, string>, string>();

        public CommandResult LastResult { get; private set; }

        public void RegisterDropCommand(string sourceType, string targetTypeName, string commandId)
        {
            m_DropCommands[Tuple.Create(sourceType, targetTypeName)] = commandId;
        }

        public void DoPasteUpdateUI(ICommand command, ICommandUIUpdate updateUI)
        {
            if (updateUI != null)
            {
                updateUI.Enabled = false;
            }
        }

        public CommandResult DoPasteExecute(ICommand command)
        {
            return new CommandResult(CommandReturnCodes.NOT_AVAILABLE);
        }

        public void DoDragOver(object targetObject, object alternateTargetObject, DragEventArgs dragEventArgs, IFormatterCache formatterCache,
            PasteBehaviour pasteBehaviour, MouseButton mouseButton, IViewDescription viewDescription)
        {
            var command = BuildCommand(targetObject, alternateTargetObject, formatterCache);
            var processor = Processor;
            var allowed = command != null && processor != null && processor.UpdateUI(command, new CommandUIUpdate());
            if (dragEventArgs != null)
            {
                dragEventArgs.Effect = allowed ? DragDropEffects.Copy : DragDropEffects.None;
            }
        }

        public void DoDragDrop(object targetObject, object alternateTargetObject, DragEventArgs dragEventArgs, IFormatterCache formatterCache,
            PasteBehaviour pasteBehaviour, MouseButton mouseButton, IViewDescription viewDescription)
        {
            var command = BuildCommand(targetObject, alternateTargetObject, formatterCache);
            var processor = Processor;
            LastResult = command != null && processor != null
                ? processor.Execute(command)
                : new CommandResult(CommandReturnCodes.NOT_AVAILABLE);
        }

        private static ICommandProcessor Processor => WorkingContext.Current?.DlcResolver.Get<ICommandProcessor>();

        private ICommand BuildCommand(object targetObject, object alternateTargetObject, IFormatterCache formatterCache)
        {
            var formattables = (formatterCache as FormatterCache)?.Formattables ?? new IClipboardFormattable[0];
            if (formattables.Length == 0)
            {
                return null;
            }
            foreach (var target in new[] { targetObject, alternateTargetObject })
            {
                var typeName = (target as IBrowsable)?.GetBrowsableType()?.TypeName;
                string commandId;
                if (typeName != null && m_DropCommands.TryGetValue(Tuple.Create(formattables[0].Type, typeName), out commandId))
                {
                    return new Command(commandId, new[] { target }.Concat(formattables).ToArray());
                }
            }
            return null;
        }
    }

    public class ClipboardService : IClipboardService, IDlc
    {
        public DefaultClipboardTarget DefaultClipboardTarget { get; } = new DefaultClipboardTarget();

        IClipboardTarget IClipboardService.DefaultClipboardTarget => DefaultClipboardTarget;
    }

    public static class ClipboardUtility
    {
        public static IClipboardUtility CreateDestinationSiteUtility(IClipboardFormattable[] sourceFormattables)
        {
            return new DestinationSiteUtility(sourceFormattables ?? new IClipboardFormattable[0]);
        }

        private sealed class DestinationSiteUtility : IClipboardUtility, IDestinationFormatter
        {
            private readonly IClipboardFormattable[] m_Formattables;

            public DestinationSiteUtility(IClipboardFormattable[] formattables)
            {
                m_Formattables = formattables;
            }

            public IDestinationFormatter Formatter => this;

            // Each formattable is resolved by the IObjectResolver registered under its ObjectResolver DLC id.
            public IList<ITargetClipboardObject> GetClipboardObjects()
            {
                var workingContext = WorkingContext.Current;
                var result = new List<ITargetClipboardObject>();
                foreach (var formattable in m_Formattables)
                {
                    var resolver = workingContext?.DlcResolver.Get<IObjectResolver>(formattable.ObjectResolver);
                    var realObject = resolver?.ResolveObject(workingContext, formattable, new ClipboardTypeDescriptor(formattable.Type));
                    if (realObject != null)
                    {
                        result.Add(new TargetClipboardObject(realObject));
                    }
                }
                return result;
            }

            public void Dispose()
            {
            }
        }

        private sealed class TargetClipboardObject : ITargetClipboardObject
        {
            public TargetClipboardObject(object realObject)
            {
                RealObject = realObject;
            }

            public object RealObject { get; }
        }
    }
}
