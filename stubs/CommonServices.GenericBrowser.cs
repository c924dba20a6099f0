// Stand-in for the host program (Siemens.Automation.CommonServices generic browser: .GenericBrowser, .GenericBrowser.Extensions, .GenericBrowser.LeafBrowsing), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util.Browsables;

namespace Siemens.Automation.CommonServices
{
    // Passes calls to the inner browser with unwrapped arguments and wraps the collections it returns.
    public class DelegatingGenericBrowserWrapper : IGenericBrowser
    {
        public DelegatingGenericBrowserWrapper(IGenericBrowser genericBrowser)
        {
            InnerBrowser = genericBrowser ?? throw new ArgumentNullException(nameof(genericBrowser));
        }

        public IGenericBrowser InnerBrowser { get; }

        public void InitBrowser(string browserId)
        {
            InnerBrowser.InitBrowser(browserId);
        }

        public void DefineViewScope(string viewScope)
        {
            InnerBrowser.DefineViewScope(viewScope);
        }

        public bool IsLeaf(IBrowsable browsable)
        {
            return InnerBrowser.IsLeaf(UnwrapBrowsable(browsable));
        }

        public IBrowsableCollection GetChildren(IBrowsable browsable, BrowsableCollectionBehavior behavior)
        {
            var children = InnerBrowser.GetChildren(UnwrapBrowsable(browsable), behavior);
            return children == null ? null : WrapCollection(children);
        }

        protected virtual IBrowsableCollection WrapCollection(IBrowsableCollection innerCollection)
        {
            return innerCollection;
        }

        protected virtual IBrowsable WrapBrowsable(IBrowsable innerBrowsable)
        {
            return innerBrowsable;
        }

        protected virtual IBrowsable UnwrapBrowsable(IBrowsable browsable)
        {
            return VciBrowsableWrapperBase.Unwrap(browsable) as IBrowsable ?? browsable;
        }
    }
}

namespace Siemens.Automation.CommonServices.GenericBrowser
{
    // Children of a browsable = its IBrowsableCollection service (live); no such service = a leaf with no children.
    public class GenericBrowser : IGenericBrowser, IDlc
    {
        public void InitBrowser(string browserId)
        {
        }

        public void DefineViewScope(string viewScope)
        {
        }

        public bool IsLeaf(IBrowsable browsable)
        {
            return browsable == null || !(browsable.GetService(typeof(IBrowsableCollection)) is IBrowsableCollection);
        }

        public IBrowsableCollection GetChildren(IBrowsable browsable, BrowsableCollectionBehavior behavior)
        {
            return browsable?.GetService(typeof(IBrowsableCollection)) as IBrowsableCollection
                ?? new BrowsableCollection(behavior);
        }
    }
}

namespace Siemens.Automation.CommonServices.GenericBrowser.Extensions
{
    public static class BrowsableExtensions
    {
        public static T GetService<T>(this IBrowsable browsable)
        {
            return browsable?.GetService(typeof(T)) is T service ? service : default(T);
        }

        // The value of the property named by the type's name attribute.
        public static object NameValue(this IBrowsable browsable)
        {
            var container = browsable.GetService<IPropertyContainer>();
            var nameOfName = browsable.GetBrowsableType()?.GetNameOfNameAttribute();
            return nameOfName == null ? null : container?[nameOfName]?.PropertyValue;
        }
    }
}

namespace Siemens.Automation.CommonServices.GenericBrowser.LeafBrowsing
{
    public interface ILeafDrivenGenericBrowser : IGenericBrowser
    {
    }

    public interface ILeafDrivenGenericBrowserFactory
    {
        ILeafDrivenGenericBrowser CreateLeafDrivenGenericBrowser(IGenericBrowser genericBrowser, IBrowsable rootBrowsable, IBrowsableCollection leafCollection);
    }

    public static class LeafDrivenGenericBrowserFactoryAccess
    {
        public static ILeafDrivenGenericBrowserFactory Get(IWorkingContext workingContext)
        {
            return workingContext?.DlcResolver.Get<ILeafDrivenGenericBrowserFactory>() ?? new LeafDrivenGenericBrowserFactory();
        }
    }

    public class LeafDrivenGenericBrowserFactory : ILeafDrivenGenericBrowserFactory, IDlc
    {
        public ILeafDrivenGenericBrowser CreateLeafDrivenGenericBrowser(IGenericBrowser genericBrowser, IBrowsable rootBrowsable, IBrowsableCollection leafCollection)
        {
            return new LeafDrivenGenericBrowser(genericBrowser, rootBrowsable, leafCollection);
        }
    }

    // Browses the generic browser's tree, keeping only the nodes that are leaves (members of the
    // leaf collection) or lead to one. Wrapped members of the leaf collection compare equal to
    // their inner objects, so equality is checked both ways.
    public class LeafDrivenGenericBrowser : ILeafDrivenGenericBrowser
    {
        private readonly IGenericBrowser m_GenericBrowser;
        private readonly IBrowsableCollection m_LeafCollection;
        private readonly Dictionary<IBrowsable, LeafDrivenChildren> m_Children = new Dictionary<IBrowsable, LeafDrivenChildren>(BrowsableComparer.Instance);

        public LeafDrivenGenericBrowser(IGenericBrowser genericBrowser, IBrowsable rootBrowsable, IBrowsableCollection leafCollection)
        {
            m_GenericBrowser = genericBrowser ?? throw new ArgumentNullException(nameof(genericBrowser));
            m_LeafCollection = leafCollection ?? throw new ArgumentNullException(nameof(leafCollection));
            RootBrowsable = rootBrowsable;
            if (m_LeafCollection is IBrowsableCollectionEvents events)
            {
                events.CollectionChangedEvent += OnLeafCollectionChanged;
            }
        }

        public IBrowsable RootBrowsable { get; }

        public void InitBrowser(string browserId)
        {
            m_GenericBrowser.InitBrowser(browserId);
        }

        public void DefineViewScope(string viewScope)
        {
            m_GenericBrowser.DefineViewScope(viewScope);
        }

        public bool IsLeaf(IBrowsable browsable)
        {
            // Import targets (groups) are in the leaf collection too; only objects without children of their own are leaves.
            return browsable != null && m_GenericBrowser.IsLeaf(browsable) && GetLeaves().Contains(browsable);
        }

        // One live collection per node; it follows changes of the leaf collection and of the node's own children.
        public IBrowsableCollection GetChildren(IBrowsable browsable, BrowsableCollectionBehavior behavior)
        {
            if (browsable == null)
            {
                return new BrowsableCollection(behavior);
            }
            LeafDrivenChildren children;
            if (!m_Children.TryGetValue(browsable, out children) || children.IsDisposed)
            {
                children = new LeafDrivenChildren(this, browsable, m_GenericBrowser.GetChildren(browsable, behavior), behavior);
                m_Children[browsable] = children;
            }
            return children;
        }

        internal HashSet<IBrowsable> GetLeaves()
        {
            return new HashSet<IBrowsable>(m_LeafCollection.Where(leaf => leaf != null), BrowsableComparer.Instance);
        }

        internal bool LeadsToLeaf(IBrowsable node, HashSet<IBrowsable> leaves, HashSet<IBrowsable> visited)
        {
            if (leaves.Contains(node))
            {
                return true;
            }
            if (!visited.Add(node) || m_GenericBrowser.IsLeaf(node))
            {
                return false;
            }
            var children = m_GenericBrowser.GetChildren(node, BrowsableCollectionBehavior.None);
            return children != null && children.Any(child => child != null && LeadsToLeaf(child, leaves, visited));
        }

        private void OnLeafCollectionChanged(object sender, BrowsableCollectionChangedEventArgs e)
        {
            foreach (var entry in m_Children.ToList())
            {
                if (entry.Value.IsDisposed)
                {
                    m_Children.Remove(entry.Key);
                }
                else
                {
                    entry.Value.Update();
                }
            }
        }

        private sealed class LeafDrivenChildren : BrowsableCollection
        {
            private readonly LeafDrivenGenericBrowser m_Browser;
            private readonly IBrowsableCollection m_Source;

            public LeafDrivenChildren(LeafDrivenGenericBrowser browser, IBrowsable parent, IBrowsableCollection source, BrowsableCollectionBehavior behavior)
                : base(behavior)
            {
                m_Browser = browser;
                Parent = parent;
                m_Source = source;
                if (m_Source is IBrowsableCollectionEvents events)
                {
                    events.CollectionChangedEvent += OnSourceChanged;
                }
                Update();
            }

            public IBrowsable Parent { get; }

            public void Update()
            {
                if (IsDisposed)
                {
                    return;
                }
                var leaves = m_Browser.GetLeaves();
                var visited = new HashSet<IBrowsable>(BrowsableComparer.Instance);
                var wanted = (m_Source ?? Enumerable.Empty<IBrowsable>())
                    .Where(child => child != null && !child.IsDeleted && m_Browser.LeadsToLeaf(child, leaves, visited))
                    .ToList();
                using (Suspend())
                {
                    foreach (var item in this.Where(item => !wanted.Contains(item)).ToList())
                    {
                        Remove(item);
                    }
                    foreach (var item in wanted)
                    {
                        Add(item);
                    }
                }
            }

            private void OnSourceChanged(object sender, BrowsableCollectionChangedEventArgs e)
            {
                Update();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && m_Source is IBrowsableCollectionEvents events)
                {
                    events.CollectionChangedEvent -= OnSourceChanged;
                }
                base.Dispose(disposing);
            }
        }

        private sealed class BrowsableComparer : IEqualityComparer<IBrowsable>
        {
            public static readonly BrowsableComparer Instance = new BrowsableComparer();

            public bool Equals(IBrowsable x, IBrowsable y)
            {
                return ReferenceEquals(x, y) || (x != null && y != null && (x.Equals(y) || y.Equals(x)));
            }

            public int GetHashCode(IBrowsable obj)
            {
                return obj?.GetHashCode() ?? 0;
            }
        }
    }
}
