using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding.DataBinding.TypeConverter;
using System;
using System.ComponentModel;
using System.IO;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    /// <summary>
    /// The base path is taken from the root directory adapter.
    /// 
    /// The relative path is calculated whenever the current directory is set
    /// and is reset when the root directory changes.
    /// </summary>
    internal class CurrentDirectoryPropertyAdapter : DelegatingPropertyAdapterBase
    {
        /// <summary>
        /// Relative part below the root directory; empty means the root itself. Reset to empty
        /// whenever the root adapter fires.
        /// </summary>
        private string m_RelativePath;

        private event EventHandler<PropertyAdapterUpdateEventArgs> m_PropertyChanged;

        public CurrentDirectoryPropertyAdapter(RootDirectoryPropertyAdapter innerAdapter)
            : base(innerAdapter)
        {
            m_RelativePath = "";
        }

        /// <summary>
        /// A new root invalidates any subfolder chosen under the old one, so the view falls back to
        /// the root.
        /// </summary>
        private void ResetRelativePath(object sender, EventArgs e)
        {
            m_RelativePath = "";
            FirePropertyChanged();
        }

        public override bool Enable
        {
            get { return true; }
        }

        public override TypeConverter TypeConverter
        {
            get { return new CurrentDirectoryConverter(); }
        }

        public override object PropertyValue
        {
            get
            {
                // Null while no root is set. Example: root "C:\ws" and relative "a" give "C:\ws\a".
                if (InnerAdapter.PropertyValue is string basePath)
                {
                    return Path.Combine(basePath, m_RelativePath);
                }

                return null;
            }

            set
            {
                // This can only be setted temporarily, so the doubleclick is reading out
                // the overall path and not only the relative path.

                if (!(value is ISafeDirectoryInfo currentDirectory))
                {
                    return;
                }

                // Without a valid root no relative path can be derived, so the value is left
                // unchanged.
                if (!SafeDirectoryInfo.TryCreate((string)InnerAdapter.PropertyValue, out var basePath))
                {
                    return;
                }

                // Directories outside the root are ignored. Both paths end with a separator when
                // they are compared, so "C:\ws2" does not match root "C:\ws".
                if ((currentDirectory.FullName + Path.DirectorySeparatorChar).StartsWith(basePath.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                {
                    // the current directory is relative to the workspace path.
                    var relPath = currentDirectory.FullName.Remove(0, basePath.FullName.Length);
                    m_RelativePath = relPath.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    FirePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Subscribes to the root adapter only while at least one listener is attached, and
        /// unsubscribes once the last one leaves.
        /// </summary>
        public override event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged
        {
            add
            {
                if (m_PropertyChanged == null)
                    Subscribe();

                m_PropertyChanged += value;
            }
            remove
            {
                m_PropertyChanged -= value;
                if (m_PropertyChanged == null)
                    Unsubscribe();
            }
        }

        private void Subscribe()
        {
            InnerAdapter.PropertyChanged += ResetRelativePath;
        }

        private void Unsubscribe()
        {
            InnerAdapter.PropertyChanged -= ResetRelativePath;
        }

        protected void FirePropertyChanged()
        {
            m_PropertyChanged?.Invoke(this, new PropertyAdapterUpdateEventArgs());
        }
    }
}
