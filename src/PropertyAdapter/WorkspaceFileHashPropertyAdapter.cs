/*
 * Read-only string property giving the MD5 hash of the workspace file held by a monitoring
 * adapter. The hash is computed fresh on every read. It is null when there is no file info or no
 * file at its path. Change events go to the monitoring adapter, so consumers are prompted to
 * re-read when that adapter reports a change.
 */
using System;
using System.ComponentModel;
using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util;
using Siemens.Automation.Vci.Util.SafeFileHandling;


namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
    internal class WorkspaceFileHashPropertyAdapter : IPropertyAdapter
    {
        private readonly IBrowsable m_ParentBrowsable;
        private readonly IPropertyAdapter m_WorkspaceFileMonitoringAdapter;
	    /// <summary>
	    /// Each adapter creates its own file-handling helper.
	    /// </summary>
	    private readonly IFileHandlingSupport m_FileHandlingSupport = new FileHandlingSupport();

        public WorkspaceFileHashPropertyAdapter(IBrowsable parentBrowsable, IPropertyAdapter workspaceFileMonitoringAdapter)
        {
            m_ParentBrowsable = parentBrowsable;
            m_WorkspaceFileMonitoringAdapter = workspaceFileMonitoringAdapter;
        }

        public object GetService(Type serviceType)
        {
            return null;
        }

        #region PropertyValue
        /// <summary>
        /// Direct access to the property value
        /// </summary>
        public object PropertyValue
        {
            get
            {
                // A value that is not an ISafeFileInfo yields null.
                var workspaceFileValue = m_WorkspaceFileMonitoringAdapter.PropertyValue as ISafeFileInfo;

                if (workspaceFileValue == null)
                {
                    return null;
                }

                var filePath = workspaceFileValue.ToString();
                // Existence is checked on the path text from ToString before any hashing is tried.
                if (!File.Exists(filePath))
                {
                    return null;
                }
                // The whole file is hashed on every read, so the cost grows with file size each
                // time the value is queried.
                return m_FileHandlingSupport.GenerateMd5FileHash(workspaceFileValue);
            }
            // Always throws; the hash can only be read.
            set { throw new NotSupportedException(); }
        }

		/// <summary>
		/// Sets the property value of the property adapter without firing the changed event.
		/// </summary>
		/// <param name="value">The new value.</param>
        public void SetValueWithoutCommand(object value)
        {
            throw new NotSupportedException("This property adater doesn't support setting without a command.");
        }
        #endregion

        /// <summary>
        /// Handlers are attached to the monitoring adapter, so they fire when the path changes or
        /// the watched file changes.
        /// </summary>
        event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
        {
            add { m_WorkspaceFileMonitoringAdapter.PropertyChanged += value; }
            remove { m_WorkspaceFileMonitoringAdapter.PropertyChanged -= value; }
        }

        public TypeConverter TypeConverter
        {
            // Uses the standard string converter.
            get { return TypeDescriptor.GetConverter(typeof(string)); }
        }

        public object TypeEditor
        {
            get { return null; }
        }

        public bool ReadOnly
        {
            get { return true; }
        }

        public bool Browsable
        {
            get { return true; }
        }

        public bool Enable
        {
            get { return true; }
        }

		public object PropertyOwner
        {
			get { return m_ParentBrowsable; }
        }

        public string PropertyName
        {
			get { return "WorkspaceFileHash"; }
        }

        public Type PropertyType
        {
			get { return typeof(string); }
        }
    }
}
