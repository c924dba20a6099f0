// Stand-in for the host program (Siemens.Automation.ObjectFrame), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices.ClipboardService;

namespace Siemens.Automation.ObjectFrame
{
    public interface ICoreObject : IServiceProvider
    {
        Guid Guid { get; }
        bool IsDeleted { get; }
    }

    public interface ICorePersistence
    {
        bool IsReadOnly { get; }
        IDictionary<string, ICoreObject> RootObjects { get; }
    }

    // A project object: a group (with children) or a block (with content text).
    public class CoreObject : ICoreObject, IBrowsable, IObjectScopeProvider
    {
        private readonly List<CoreObject> m_Children = new List<CoreObject>();
        private readonly Dictionary<Type, object> m_Services = new Dictionary<Type, object>();
        private readonly SimplePropertyAdapter m_NameAdapter;
        private readonly SimplePropertyAdapter m_ContentAdapter;
        private readonly CorePropertyContainer m_Properties;
        private BrowsableCollection m_ChildCollection;
        private string m_Content;

        // A group that belongs to no project (for example the workspace's host object).
        public CoreObject(string name)
            : this(name, true, null, null, null)
        {
        }

        private CoreObject(string name, bool isGroup, string content, CoreObject parent, Project project)
        {
            Guid = Guid.NewGuid();
            Name = name ?? string.Empty;
            IsGroup = isGroup;
            Parent = parent;
            Project = project;
            m_Content = isGroup ? null : content ?? string.Empty;
            m_NameAdapter = new SimplePropertyAdapter("Name", this, typeof(string), Name) { ReadOnly = true };
            var adapters = new List<SimplePropertyAdapter> { m_NameAdapter };
            if (!isGroup)
            {
                m_ContentAdapter = new SimplePropertyAdapter("Content", this, typeof(string), m_Content) { ReadOnly = true };
                adapters.Add(m_ContentAdapter);
            }
            m_Properties = new CorePropertyContainer(adapters);
        }

        public event EventHandler ContentChanged;

        public Guid Guid { get; }
        public string Name { get; }
        public CoreObject Parent { get; private set; }
        public Project Project { get; }
        public bool IsGroup { get; }
        public bool IsDeleted { get; private set; }
        public bool IsConsistent { get; set; } = true;
        public IReadOnlyList<CoreObject> Children => m_Children.ToList();

        // Path below the project root, e.g. "Group/Block"; the root's path is empty.
        public string Path
        {
            get
            {
                if (Parent == null)
                {
                    return Project != null ? string.Empty : Name;
                }
                var parentPath = Parent.Path;
                return parentPath.Length == 0 ? Name : parentPath + "/" + Name;
            }
        }

        // Setting a different text marks the block as changed (not consistent) and raises ContentChanged.
        public string Content
        {
            get => m_Content;
            set
            {
                if (IsGroup)
                {
                    throw new InvalidOperationException("A group has no content: " + Path);
                }
                value = value ?? string.Empty;
                if (value == m_Content)
                {
                    return;
                }
                m_Content = value;
                IsConsistent = false;
                m_ContentAdapter.PropertyValue = value;
                ContentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public CoreObject AddChild(string name, bool isGroup, string content)
        {
            if (!IsGroup || IsDeleted)
            {
                throw new InvalidOperationException("Cannot add an object to " + Path);
            }
            var child = new CoreObject(name, isGroup, content, this, Project);
            m_Children.Add(child);
            LiveChildCollection()?.Add(child);
            Project?.RaiseObjectAdded(child);
            return child;
        }

        public void Delete()
        {
            if (IsDeleted)
            {
                return;
            }
            if (Parent != null)
            {
                Parent.m_Children.Remove(this);
                Parent.LiveChildCollection()?.Remove(this);
            }
            MarkDeleted();
        }

        public void AddService(Type serviceType, object service)
        {
            m_Services[serviceType] = service;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                return null;
            }
            if (m_Services.TryGetValue(serviceType, out var service))
            {
                return service;
            }
            if (serviceType == typeof(IBrowsableCollection))
            {
                return IsGroup ? ChildCollection() : null;
            }
            if (serviceType == typeof(IPropertyContainer))
            {
                return m_Properties;
            }
            if (serviceType == typeof(IBrowsableTypeInfo))
            {
                return GetBrowsableType();
            }
            if (serviceType == typeof(ICorePersistence))
            {
                return Project;
            }
            return serviceType.IsInstanceOfType(this) ? this : null;
        }

        public IBrowsableTypeInfo GetBrowsableType()
        {
            return IsGroup ? CoreObjectTypeInfo.Group : CoreObjectTypeInfo.Block;
        }

        public override string ToString()
        {
            return Name;
        }

        bool IBrowsable.IsLink => false;

        bool IBrowsable.SupportsMultiRelationQuery => false;

        IBrowsableCollection IBrowsable.GetRelatedObjects(string[] relationNames, IBrowsingFilter filter, IBrowsingSorter sorter, string[] preloadAttributes, BrowsableCollectionBehavior collectionBehavior)
        {
            return IsGroup ? ChildCollection() : null;
        }

        bool IObjectScopeProvider.IsScopeRoot => Parent == null;

        ObjectScope IObjectScopeProvider.Scope => new ObjectScope("CoreObject", Guid.ToString());

        ObjectScopePath IObjectScopeProvider.ScopePath
        {
            get
            {
                var path = Parent != null ? new ObjectScopePath(((IObjectScopeProvider)Parent).ScopePath) : new ObjectScopePath();
                path.Add(((IObjectScopeProvider)this).Scope);
                return path;
            }
        }

        // The children as a browsable collection that follows adds and deletes (made again after a consumer disposed it).
        private BrowsableCollection ChildCollection()
        {
            if (m_ChildCollection == null || m_ChildCollection.IsDisposed)
            {
                m_ChildCollection = new BrowsableCollection(m_Children.Cast<IBrowsable>());
            }
            return m_ChildCollection;
        }

        private BrowsableCollection LiveChildCollection()
        {
            return m_ChildCollection != null && !m_ChildCollection.IsDisposed ? m_ChildCollection : null;
        }

        private void MarkDeleted()
        {
            IsDeleted = true;
            foreach (var child in m_Children.ToList())
            {
                child.MarkDeleted();
            }
            Project?.RaiseObjectRemoved(this);
        }

        internal static CoreObject CreateRoot(string name, Project project)
        {
            return new CoreObject(name, true, null, null, project);
        }

        private sealed class CoreObjectTypeInfo : IBrowsableTypeInfo
        {
            public static readonly CoreObjectTypeInfo Group = new CoreObjectTypeInfo("Group", "Groups");
            public static readonly CoreObjectTypeInfo Block = new CoreObjectTypeInfo("Block", "Blocks");

            private readonly string m_Plural;

            private CoreObjectTypeInfo(string typeName, string plural)
            {
                TypeName = typeName;
                m_Plural = plural;
            }

            public string TypeName { get; }

            public IBrowsableTypeInfo[] GetBaseTypes() => new IBrowsableTypeInfo[0];

            public ImageResource GetIcon() => null;

            public MultiLanguageString GetLocalizedAttributeName(string attributeName) => new MultiLanguageString(attributeName);

            public MultiLanguageString GetLocalizedTypeName(bool plural) => new MultiLanguageString(plural ? m_Plural : TypeName);

            public string GetNameOfNameAttribute() => "Name";
        }

        private sealed class CorePropertyContainer : IPropertyContainer
        {
            private readonly List<SimplePropertyAdapter> m_Adapters;
            private EventHandler m_ObjectChanged;

            public CorePropertyContainer(List<SimplePropertyAdapter> adapters)
            {
                m_Adapters = adapters;
                foreach (var adapter in adapters)
                {
                    adapter.PropertyChanged += (sender, e) => m_ObjectChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public IPropertyAdapter this[string name] => m_Adapters.FirstOrDefault(a => a.PropertyName == name);

            public IList<string> Properties => m_Adapters.Select(a => a.PropertyName).ToList();

            public event EventHandler ObjectChanged
            {
                add => m_ObjectChanged += value;
                remove => m_ObjectChanged -= value;
            }
        }
    }

    // A project: a tree of core objects under one root group.
    public class Project : ICorePersistence
    {
        private Project(string name)
        {
            Root = CoreObject.CreateRoot(name, this);
            RootObjects = new Dictionary<string, ICoreObject> { { "Project", Root } };
        }

        public event Action<CoreObject> ObjectAdded;
        public event Action<CoreObject> ObjectRemoved;

        public CoreObject Root { get; }
        public bool IsReadOnly => false;
        public IDictionary<string, ICoreObject> RootObjects { get; }

        // Every object of the tree below and including the root (depth first).
        public IEnumerable<CoreObject> AllObjects => Descendants(Root);

        // Sub-folders become groups, files become blocks named after the file (without extension) holding its text.
        public static Project LoadFromFolder(string folder)
        {
            var directory = new DirectoryInfo(folder);
            if (!directory.Exists)
            {
                throw new DirectoryNotFoundException("Project folder not found: " + folder);
            }
            var project = new Project(directory.Name);
            Load(project.Root, directory);
            return project;
        }

        // "Group/Block" below the root ('/' or '\'); "" is the root; null when nothing matches.
        public CoreObject Find(string path)
        {
            var current = Root;
            foreach (var part in (path ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current = current.Children.FirstOrDefault(c => string.Equals(c.Name, part, StringComparison.OrdinalIgnoreCase));
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        internal void RaiseObjectAdded(CoreObject coreObject)
        {
            ObjectAdded?.Invoke(coreObject);
        }

        internal void RaiseObjectRemoved(CoreObject coreObject)
        {
            ObjectRemoved?.Invoke(coreObject);
        }

        private static IEnumerable<CoreObject> Descendants(CoreObject coreObject)
        {
            yield return coreObject;
            foreach (var child in coreObject.Children)
            {
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }

        private static void Load(CoreObject group, DirectoryInfo directory)
        {
            foreach (var subDirectory in directory.GetDirectories().Where(d => !d.Name.StartsWith(".")).OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
            {
                Load(group.AddChild(subDirectory.Name, true, null), subDirectory);
            }
            foreach (var file in directory.GetFiles().Where(f => !f.Name.StartsWith(".")).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                group.AddChild(System.IO.Path.GetFileNameWithoutExtension(file.Name), false, File.ReadAllText(file.FullName));
            }
        }
    }
}
