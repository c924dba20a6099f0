// Stand-in for the host program (Siemens.Automation.FrameApplication and its sub-namespaces), not the real host: a small working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.FrameApplication
{
    public interface ICommandUIUpdateData
    {
        IPropertyContainer PropertyContainer { get; set; }
        string PropertyName { get; set; }
    }
}

namespace Siemens.Automation.FrameApplication.DataBinding
{
    /// <summary>A container of adapters; a change of any adapter raises ObjectChanged with that adapter as sender.</summary>
    public class PropertyContainerBase : IPropertyContainer
    {
        private readonly List<IPropertyAdapter> m_Adapters;

        public PropertyContainerBase(params IPropertyAdapter[] propertyAdapters)
        {
            m_Adapters = (propertyAdapters ?? new IPropertyAdapter[0]).Where(a => a != null).ToList();
            foreach (var adapter in m_Adapters)
            {
                adapter.PropertyChanged += OnAdapterChanged;
            }
        }

        public event EventHandler ObjectChanged;

        public IPropertyAdapter this[string name] => m_Adapters.FirstOrDefault(a => a.PropertyName == name);

        public IList<string> Properties => m_Adapters.Select(a => a.PropertyName).ToList();

        private void OnAdapterChanged(object sender, PropertyAdapterUpdateEventArgs e)
        {
            ObjectChanged?.Invoke(sender, e);
        }
    }
}

namespace Siemens.Automation.FrameApplication.Goto
{
    public interface IDemandUIContext
    {
        void SetUIContext(IWorkingContext workingContext);
    }
}

namespace Siemens.Automation.FrameApplication.Menu
{
    public class DynamicCommandMenuItemParams
    {
        public DynamicCommandMenuItemParams(string commandId, MultiLanguageString text)
        {
            CommandId = commandId;
            Text = text;
        }

        public string CommandId { get; }
        public MultiLanguageString Text { get; }
    }

    public interface IDynamicGroupMenuItemStructure
    {
        IEnumerable CommandObjects { get; }
        void AddDynamicCommandMenuItem(DynamicCommandMenuItemParams menuItemParams);
    }

    public interface IDynamicMenuExtension
    {
        void InitializeDynamicMenus(IDynamicGroupMenuItemStructure parentMenuStructure);
    }
}

namespace Siemens.Automation.FrameApplication.Navigation.Base.CommandHandling
{
    public class GotoNavigationCommandData : ICommandData
    {
        public GotoNavigationCommandData(IBrowsable target, bool select, bool openEditor, bool newWindow)
        {
            Target = target;
        }

        public IBrowsable Target { get; }
    }

    /// <summary>Claims GotoNavigationCommandData: records the target and prints "Navigated to &lt;name&gt;".</summary>
    public class NavigationHandler : ICommandHandler
    {
        public static IBrowsable LastTarget { get; set; }

        public ICommandLogic CreateLogic(ICommand command)
        {
            var data = command?.CommandObjects?.OfType<GotoNavigationCommandData>().FirstOrDefault();
            return data == null ? null : new Logic(data);
        }

        internal static string NameOf(IBrowsable browsable)
        {
            var container = browsable.AccessService<IPropertyContainer>();
            var nameAttribute = browsable.GetBrowsableType()?.GetNameOfNameAttribute() ?? "Name";
            return container?[nameAttribute]?.PropertyValue?.ToString() ?? browsable.ToString();
        }

        private sealed class Logic : ICommandLogic
        {
            private readonly GotoNavigationCommandData m_Data;

            public Logic(GotoNavigationCommandData data)
            {
                m_Data = data;
            }

            public bool UpdateCommandUi(ICommandUIUpdate update)
            {
                var enabled = m_Data.Target != null && !m_Data.Target.IsDeleted;
                if (update != null)
                {
                    update.Enabled = enabled;
                }
                return enabled;
            }

            public CommandResult Execute()
            {
                if (m_Data.Target == null || m_Data.Target.IsDeleted)
                {
                    return new CommandResult(CommandReturnCodes.Failed);
                }
                LastTarget = m_Data.Target;
                Console.WriteLine("Navigated to " + NameOf(m_Data.Target));
                return new CommandResult(CommandReturnCodes.OK, m_Data.Target);
            }
        }
    }
}

namespace Siemens.Automation.FrameApplication.SettingsEditor
{
    public interface IPropertyViewControlInfoProvider
    {
        IDictionary<string, object> GetTargetObjects();
        void CheckInstanceAfterCreation(Control ctrl);
    }
}
