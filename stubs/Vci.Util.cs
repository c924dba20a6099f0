// Stand-in for the host program (Siemens.Automation.Vci.Util, .BusinessLogic, .DataBinding.PropertyAdapter), not the real host: a small working replacement.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.Util
{
    public interface IFileHandlingSupport
    {
        string GenerateMd5FileHash(ISafeFileInfo file);
    }

    public class FileHandlingSupport : IFileHandlingSupport
    {
        public string GenerateMd5FileHash(ISafeFileInfo file)
        {
            return file == null ? null : ComputeMd5(file.FullName);
        }

        // Stand-in helper: hex MD5 of a file, null when the file does not exist.
        public static string ComputeMd5(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        public void MoveFile(ISafeFileInfo source, ISafeFileInfo target)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target.FullName));
            File.Move(source.FullName, target.FullName);
        }

        public void MoveDirectory(ISafeDirectoryInfo source, ISafeDirectoryInfo target)
        {
            string from = source.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string to = target.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string parent = Path.GetDirectoryName(to);
            if (!string.IsNullOrEmpty(parent))
            {
                Directory.CreateDirectory(parent);
            }
            Directory.Move(from, to);
        }
    }

    public class VciAddIn
    {
        public VciAddIn(string addInName, string identifier)
        {
            AddInName = addInName;
            Identifier = identifier;
        }

        public string AddInName { get; }

        public string Identifier { get; }

        public override bool Equals(object obj)
        {
            return obj is VciAddIn other && other.Identifier == Identifier && other.AddInName == AddInName;
        }

        public override int GetHashCode()
        {
            return (Identifier ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return AddInName;
        }
    }
}

namespace Siemens.Automation.Vci.Util.BusinessLogic
{
    public abstract class BusinessLogicDlcBase : IDlc, IAttachableDlc
    {
        protected IWorkingContext WorkingContext { get; private set; }

        public void Attach(IWorkingContext workingContext)
        {
            WorkingContext = workingContext;
            PostAttach();
        }

        public virtual void PostAttach()
        {
        }
    }

    public interface IVciProgress<T> : IDisposable
    {
        // Stand-in members: the business logic reports each item it starts and completes.
        void StartItem(T item);

        void CompleteItem(T item);
    }

    public abstract class SimpleVciProgress<T> : IVciProgress<T>
    {
        protected SimpleVciProgress(IEnumerable<T> allItems, IProgressService progressService)
        {
            AllItems = (allItems ?? Enumerable.Empty<T>()).ToList();
        }

        protected IList<T> AllItems { get; }

        protected int CountOfCompletedItems { get; private set; }

        public MultilingualText MainText { get; private set; }

        public MultilingualText DetailedText { get; private set; }

        public MultilingualText DialogCaption { get; private set; }

        public bool IsDisposed { get; private set; }

        protected abstract MultilingualText GetMainTextForItem(T currentItem);

        protected abstract MultilingualText GetDetailedTextForItem(T currentItem);

        protected abstract MultilingualText GetDialogCaption();

        protected MultilingualText GetResourceText(string resourceId, params object[] arguments)
        {
            // "<ClassName>_<id>" (e.g. "ExportProgress_MainText") first, then the plain id.
            string specificId = GetType().Name + "_" + resourceId;
            MultilingualText text = MultilingualTextFactory.CreateResourceBased(specificId, GetType(), arguments ?? new object[0]);
            return text.ToString() == specificId ? MultilingualTextFactory.CreateResourceBased(resourceId, GetType(), arguments ?? new object[0]) : text;
        }

        public void StartItem(T item)
        {
            if (DialogCaption == null)
            {
                DialogCaption = GetDialogCaption();
            }
            MainText = GetMainTextForItem(item);
            DetailedText = GetDetailedTextForItem(item);
        }

        public void CompleteItem(T item)
        {
            CountOfCompletedItems++;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}

namespace Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter
{
    public abstract class DelegatingPropertyAdapterBase : IPropertyAdapter
    {
        protected DelegatingPropertyAdapterBase(IPropertyAdapter innerAdapter)
        {
            InnerAdapter = innerAdapter;
        }

        protected IPropertyAdapter InnerAdapter { get; }

        public virtual object PropertyValue
        {
            get { return InnerAdapter?.PropertyValue; }
            set
            {
                if (InnerAdapter != null)
                {
                    InnerAdapter.PropertyValue = value;
                }
            }
        }

        public virtual void SetValueWithoutCommand(object value)
        {
            InnerAdapter?.SetValueWithoutCommand(value);
        }

        public virtual TypeConverter TypeConverter => InnerAdapter?.TypeConverter;

        public virtual object TypeEditor => InnerAdapter?.TypeEditor;

        public virtual bool ReadOnly => InnerAdapter == null || InnerAdapter.ReadOnly;

        public virtual bool Browsable => InnerAdapter == null || InnerAdapter.Browsable;

        public virtual bool Enable => InnerAdapter == null || InnerAdapter.Enable;

        public virtual string PropertyName => InnerAdapter?.PropertyName;

        public virtual object PropertyOwner => InnerAdapter?.PropertyOwner;

        public virtual Type PropertyType => InnerAdapter?.PropertyType ?? typeof(object);

        public virtual event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged
        {
            add
            {
                if (InnerAdapter != null)
                {
                    InnerAdapter.PropertyChanged += value;
                }
            }
            remove
            {
                if (InnerAdapter != null)
                {
                    InnerAdapter.PropertyChanged -= value;
                }
            }
        }

        public virtual object GetService(Type serviceType)
        {
            if (serviceType != null && serviceType.IsInstanceOfType(this))
            {
                return this;
            }
            return InnerAdapter?.GetService(serviceType);
        }
    }
}
