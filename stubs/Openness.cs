// Stand-in for the host program (Siemens.Automation.Openness.AddIn.* and Siemens.Automation.Vci.Openness.AddIn), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.FrameApplication.Menu;
using Siemens.Automation.Openness.AddIn.ContextMenu;
using Siemens.Automation.Openness.AddIn.Feature;
using Siemens.Automation.Vci.Openness.AddIn;

namespace Siemens.Automation.Openness.AddIn.Feature
{
    public interface IFeatureInstance<T>
    {
        T Data { get; }
    }

    public interface IFeatureInstanceManagerFactory
    {
        IEnumerable<T> CreateInstance<T>();
    }

    /// <summary>Holds the feature instances of the stand-in; CreateInstance&lt;T&gt; returns those that are a T.</summary>
    public class StandInFeatureInstanceManagerFactory : IFeatureInstanceManagerFactory
    {
        public List<object> Instances { get; } = new List<object>();

        public IEnumerable<T> CreateInstance<T>() => Instances.OfType<T>().ToList();
    }
}

namespace Siemens.Automation.Openness.AddIn.ContextMenu
{
    public class ContextMenuAddIn
    {
        public ContextMenuAddIn(params string[] items)
        {
            Items = (items ?? new string[0]).Cast<object>().ToList();
        }

        public IEnumerable<object> Items { get; }
    }

    public static class ContextMenuAddInDraw
    {
        /// <summary>Adds one menu item per item of every feature instance (the menu structure shows them).</summary>
        public static void Draw(IDynamicGroupMenuItemStructure parentMenuStructure, IEnumerable<IFeatureInstance<ContextMenuAddIn>> featureInstances, bool arg)
        {
            foreach (var instance in featureInstances)
            {
                foreach (var item in instance.Data?.Items ?? Enumerable.Empty<object>())
                {
                    var text = item?.ToString() ?? string.Empty;
                    parentMenuStructure.AddDynamicCommandMenuItem(
                        new DynamicCommandMenuItemParams("Openness.AddIn.ContextMenu." + text, new MultiLanguageString(text)));
                }
            }
        }
    }
}

namespace Siemens.Automation.Openness.AddIn.Service
{
    public interface IAddInManager
    {
        T GetService<T>();
        bool WaitOnPreLoad(int timeout);
    }

    public class StandInAddInManager : IAddInManager, IDlc
    {
        public StandInFeatureInstanceManagerFactory FeatureInstanceManagerFactory { get; } = new StandInFeatureInstanceManagerFactory();

        public bool Loaded { get; set; } = true;

        public void AddContextMenuAddIn(string vciAddInIdentifier, params string[] items)
        {
            FeatureInstanceManagerFactory.Instances.Add(new VciRepositoryAddIn(vciAddInIdentifier, new ContextMenuAddIn(items)));
        }

        public T GetService<T>() => FeatureInstanceManagerFactory is T factory ? factory : default(T);

        public bool WaitOnPreLoad(int timeout) => Loaded;
    }
}

namespace Siemens.Automation.Vci.Openness.AddIn
{
    public class VciFeatureInstanceData : IFeatureInstance<ContextMenuAddIn>
    {
        public VciFeatureInstanceData(ContextMenuAddIn data)
        {
            Data = data;
        }

        public ContextMenuAddIn Data { get; }
    }

    public class VciRepositoryAddIn : IFeatureInstance<ContextMenuAddIn>
    {
        public VciRepositoryAddIn(string identifier, ContextMenuAddIn data)
        {
            Identifier = identifier;
            Data = data;
        }

        public string Identifier { get; }
        public ContextMenuAddIn Data { get; }
    }
}
