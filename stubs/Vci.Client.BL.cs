// Stand-in for the host program (Siemens.Automation.Vci.Client.BL), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.Client.BL
{
    public interface IVciClientProvider
    {
        IVciSupportProvider GetSupportProvider(IBrowsable browsable);
        IBrowsableCollection GetExportableObjects();
        IBrowsableCollection GetImportTargetObjects();
    }

    public interface IVciSupportProvider
    {
        IVciEnabledObjectSupport GetEnabledObjectSupport();
        IVciExportSupport GetExportSupport();
        IVciImportSupport GetImportSupport();
        IVciFingerprintSupport GetFingerprintSupport();
        IVciLinkToWorkspaceSupport GetLinkToWorkspaceSupport();
    }

    public interface IVciEnabledObjectSupport
    {
        IPropertyAdapter GetEnabledObjectPropertyAdapter();
    }

    public interface IVciExportSupport
    {
        bool IsConsistent();
    }

    public interface IVciImportSupport
    {
    }

    public interface IVciFingerprintSupport
    {
        IPropertyAdapter GetFingerprintPropertyAdapter();
    }

    public interface IVciLinkToWorkspaceSupport
    {
        IEnumerable<string> SupportedFileExtensions();
    }

    public class VciFingerprint
    {
        public VciFingerprint(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public interface IFileInfoParserServiceManager
    {
        IParsedFileInfo GetParsedFileInfo(ISafeFileInfo fileInfo);
    }

    public interface IParsedFileInfo
    {
        ISafeFileInfo FileInfo { get; }
        string ObjectName { get; }
        IParsedFileViewDescription ViewDescription { get; }
    }

    public interface IParsedFileViewDescription
    {
        ImageResource ObjectIcon { get; }
        int ObjectSortingWeight { get; }
    }

    // The client of the stand-in project: blocks are exported, groups (the root included) take imports.
    public class StandInClientProvider : IVciClientProvider, IDlc
    {
        private readonly Project m_Project;
        private readonly Dictionary<CoreObject, SupportProvider> m_SupportProviders = new Dictionary<CoreObject, SupportProvider>();
        private BrowsableCollection m_Exportable;
        private BrowsableCollection m_ImportTargets;

        public StandInClientProvider(Project project)
        {
            m_Project = project ?? throw new ArgumentNullException(nameof(project));
            m_Project.ObjectAdded += OnObjectAdded;
            m_Project.ObjectRemoved += OnObjectRemoved;
        }

        // All blocks; the collection follows added and deleted blocks.
        public IBrowsableCollection GetExportableObjects()
        {
            if (m_Exportable == null || m_Exportable.IsDisposed)
            {
                m_Exportable = new BrowsableCollection(m_Project.AllObjects.Where(o => !o.IsGroup));
            }
            return m_Exportable;
        }

        // All groups including the root; the collection follows added and deleted groups.
        public IBrowsableCollection GetImportTargetObjects()
        {
            if (m_ImportTargets == null || m_ImportTargets.IsDisposed)
            {
                m_ImportTargets = new BrowsableCollection(m_Project.AllObjects.Where(o => o.IsGroup));
            }
            return m_ImportTargets;
        }

        // Accepts the project's objects, also inside wrappers; null for anything else.
        public IVciSupportProvider GetSupportProvider(IBrowsable browsable)
        {
            var coreObject = Unwrap(browsable);
            if (coreObject == null || coreObject.Project != m_Project)
            {
                return null;
            }
            if (!m_SupportProviders.TryGetValue(coreObject, out var supportProvider))
            {
                supportProvider = new SupportProvider(coreObject);
                m_SupportProviders[coreObject] = supportProvider;
            }
            return supportProvider;
        }

        private static CoreObject Unwrap(IBrowsable browsable)
        {
            object current = browsable;
            while (current is VciBrowsableWrapperBase wrapper)
            {
                current = wrapper.InnerBrowsable;
            }
            return current as CoreObject ?? (browsable as IServiceProvider)?.GetService(typeof(ICoreObject)) as CoreObject;
        }

        private void OnObjectAdded(CoreObject coreObject)
        {
            var collection = coreObject.IsGroup ? m_ImportTargets : m_Exportable;
            if (collection != null && !collection.IsDisposed)
            {
                collection.Add(coreObject);
            }
        }

        private void OnObjectRemoved(CoreObject coreObject)
        {
            var collection = coreObject.IsGroup ? m_ImportTargets : m_Exportable;
            if (collection != null && !collection.IsDisposed)
            {
                collection.Remove(coreObject);
            }
            m_SupportProviders.Remove(coreObject);
        }

        private sealed class SupportProvider : IVciSupportProvider, IVciEnabledObjectSupport, IVciExportSupport, IVciImportSupport,
            IVciFingerprintSupport, IVciLinkToWorkspaceSupport
        {
            private readonly CoreObject m_Object;
            private IPropertyAdapter m_EnabledAdapter;
            private SimplePropertyAdapter m_FingerprintAdapter;

            public SupportProvider(CoreObject coreObject)
            {
                m_Object = coreObject;
            }

            public IVciEnabledObjectSupport GetEnabledObjectSupport() => this;

            public IVciExportSupport GetExportSupport() => m_Object.IsGroup ? null : this;

            public IVciImportSupport GetImportSupport() => m_Object.IsGroup ? this : null;

            public IVciFingerprintSupport GetFingerprintSupport() => m_Object.IsGroup ? null : this;

            public IVciLinkToWorkspaceSupport GetLinkToWorkspaceSupport() => m_Object.IsGroup ? null : this;

            public IPropertyAdapter GetEnabledObjectPropertyAdapter()
            {
                return m_EnabledAdapter ?? (m_EnabledAdapter = new SimplePropertyAdapter("IsEnabledObject", m_Object, typeof(bool), true) { ReadOnly = true });
            }

            public bool IsConsistent() => m_Object.IsConsistent;

            // List<VciFingerprint> of the content, new whenever the content changes.
            public IPropertyAdapter GetFingerprintPropertyAdapter()
            {
                if (m_FingerprintAdapter == null)
                {
                    m_FingerprintAdapter = new SimplePropertyAdapter("Fingerprints", m_Object, typeof(List<VciFingerprint>), ComputeFingerprints()) { ReadOnly = true };
                    m_Object.ContentChanged += (sender, e) => m_FingerprintAdapter.SetValueWithoutCommand(ComputeFingerprints());
                }
                return m_FingerprintAdapter;
            }

            public IEnumerable<string> SupportedFileExtensions()
            {
                return new[] { BlockFile.Extension };
            }

            private List<VciFingerprint> ComputeFingerprints()
            {
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(m_Object.Content ?? string.Empty));
                    return new List<VciFingerprint> { new VciFingerprint("Content", string.Concat(hash.Select(b => b.ToString("x2")))) };
                }
            }
        }
    }

    // The workspace file of a block: <Block Name="..">text</Block>.
    public static class BlockFile
    {
        public const string Extension = ".xml";

        public static void Write(string path, string name, string content)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), NewLineHandling = NewLineHandling.Entitize };
            using (var writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("Block");
                writer.WriteAttributeString("Name", name ?? string.Empty);
                writer.WriteString(content ?? string.Empty);
                writer.WriteEndElement();
            }
        }

        // False when the file is missing or is not a block file.
        public static bool TryRead(string path, out string name, out string content)
        {
            name = null;
            content = null;
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                using (var reader = XmlReader.Create(path, new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true, DtdProcessing = DtdProcessing.Prohibit }))
                {
                    if (reader.MoveToContent() != XmlNodeType.Element || reader.Name != "Block")
                    {
                        return false;
                    }
                    var readName = reader.GetAttribute("Name");
                    if (readName == null)
                    {
                        return false;
                    }
                    var readContent = reader.ReadElementContentAsString();
                    name = readName;
                    content = readContent;
                    return true;
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    // Reads the object name back from a block file; other files have no object name.
    public class FileInfoParserServiceManager : IFileInfoParserServiceManager
    {
        public IParsedFileInfo GetParsedFileInfo(ISafeFileInfo fileInfo)
        {
            string objectName = null;
            if (fileInfo != null && fileInfo.FullName.EndsWith(BlockFile.Extension, StringComparison.OrdinalIgnoreCase)
                && BlockFile.TryRead(fileInfo.FullName, out var name, out _))
            {
                objectName = name;
            }
            return new ParsedFileInfo(fileInfo, objectName);
        }

        private sealed class ParsedFileInfo : IParsedFileInfo, IParsedFileViewDescription
        {
            public ParsedFileInfo(ISafeFileInfo fileInfo, string objectName)
            {
                FileInfo = fileInfo;
                ObjectName = objectName;
            }

            public ISafeFileInfo FileInfo { get; }
            public string ObjectName { get; }
            public IParsedFileViewDescription ViewDescription => this;
            public ImageResource ObjectIcon => null;
            public int ObjectSortingWeight => ObjectName != null ? 1 : 0;
        }
    }
}
