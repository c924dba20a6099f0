/*
 * Exposes the workspace file linked to a project object as a string property. Reading turns the
 * file info held by a monitoring adapter into its path text, or into a resource-based message when
 * no file exists at that path. Writing takes a chosen path and runs it through a chain of checks:
 * workspace root, relative path, allowed extensions, and no other live object in the same target
 * linked to that file. It then either updates the object's existing workspace entry or creates one
 * through a command. Change events and service requests are handed straight to the monitoring
 * adapter.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using IPropertyAdapter = Siemens.Automation.Basics.DataBinding.IPropertyAdapter;
using Siemens.Automation.Vci.Workflow.BL.CommandData;

namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding.PropertyAdapter
{
    // keep this class internal to prevent it to be shown in OrtBindingPropertyEditor!
    [Private]
    internal class WorkspaceFilePropertyAdapter : IPropertyAdapter
    {
        /// <summary>
        /// Source of the value, the change events and the services; its value is expected to be an
        /// ISafeFileInfo.
        /// </summary>
        private readonly IPropertyAdapter m_WorkspaceFileMonitoringAdapter;
        private readonly IBrowsable m_ParentBrowsable;
        private readonly IVciViewModelInternal m_ViewModel;
        private readonly IVciSupportProvider m_SupportProvider;
        private readonly IWorkspaceStorageQueryHelper m_WorkspaceStorageQueryHelper;

        internal WorkspaceFilePropertyAdapter(IBrowsable parentBrowsable,
            IVciViewModelInternal viewModel,
            IPropertyAdapter workspaceFileMonitoringAdapter,
            IVciSupportProvider supportProvider,
            IWorkspaceStorageQueryHelper storageQueryHelper)
        {
            m_WorkspaceFileMonitoringAdapter = workspaceFileMonitoringAdapter;
            m_ParentBrowsable = parentBrowsable;
            m_ViewModel = viewModel;
            m_SupportProvider = supportProvider;
            m_WorkspaceStorageQueryHelper = storageQueryHelper;
        }

        /// <summary>
        /// Gets the Type of the Property
        /// </summary>
        /// <value>The type of the string.</value>
        public Type PropertyType
        {
            get { return typeof(string); }
        }

        /// <summary>
        /// Handlers are registered on the monitoring adapter itself, so this adapter keeps no
        /// handler list and raises nothing on its own.
        /// </summary>
        event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
        {
            add { m_WorkspaceFileMonitoringAdapter.PropertyChanged += value; }
            remove { m_WorkspaceFileMonitoringAdapter.PropertyChanged -= value; }
        }

        #region PropertyValue
        /// <summary>
        /// Direct access to the property value
        /// </summary>
        public object PropertyValue
        {
            get
            {
                // Any value that is not an ISafeFileInfo, including null, becomes null here and is
                // shown as an empty string.
                var workspaceFileAdapterValue = m_WorkspaceFileMonitoringAdapter.PropertyValue as ISafeFileInfo;

				// There are three outcomes: no file info gives string.Empty, an existing file
				// gives its path text, and a missing file gives a multilingual text object rather
				// than a string.
				return workspaceFileAdapterValue != null 
                    ? (File.Exists(workspaceFileAdapterValue.ToString())
							? (object) workspaceFileAdapterValue.ToString()
							: MultilingualTextFactory.CreateResourceBased("FileDoesNotExistMessage", GetType()))
						: string.Empty;
			}
            set
            {
                var workspace = m_ViewModel.Workspace;

                // Every failed check in this setter returns silently, so a rejected value leaves
                // the stored link unchanged and reports no error.
                if (m_SupportProvider == null)
                {
                    return;
                }

                // A null workspace gives a null root path through the null-conditional chain, so
                // the guard below also covers the later uses of workspace.
                var rootPath = workspace?.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyValue as string;

                if (string.IsNullOrEmpty(rootPath))
                {
                    return;
                }

                // The cast throws InvalidCastException for a value that is not a string.
                if (!SafeFileInfo.TryCreate((string)value, out var fileInfo))
                {
                    return;
                }

                if (!SafeDirectoryInfo.TryCreate(rootPath, out var directoryInfo))
                {
                    return;
                }

                // Only a file that can be expressed relative to the workspace root is accepted;
                // its RelativePath is what gets stored on the entry.
                if (!SafeRelativeFilePath.TryCreate(fileInfo, directoryInfo, out var filePath))
                {
                    return;
                }

	            var supportItem = m_SupportProvider.GetLinkToWorkspaceSupport();

                if (supportItem == null)
                {
                    return;
                }

                var filterAccepted = false;

                // The match is a case-insensitive suffix test on the full path, so an extension
                // ".txt" accepts "C:\ws\A.TXT"; an empty extension list rejects every file.
                foreach (var filterExtension in supportItem.SupportedFileExtensions())
                {
                    if (!fileInfo.FullName.EndsWith(filterExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    filterAccepted = true;
	                break;
                }

                if (!filterAccepted)
                {
                    return;
                }

                // The casts here and below throw InvalidCastException unless the parent browsable
                // is a ProjectBrowsable.
                var objectGuid = ((ProjectBrowsable)m_ParentBrowsable).Guid;
                // The value is rejected if an entry in the same target for a different object Guid
                // points at this file and that object still exists; entries of this object itself
                // are ignored, so it can be re-assigned its own file.
                if (m_WorkspaceStorageQueryHelper.GetAllWorkspaceEntriesConnectedToFileInSameTarget(filePath, workspace, ((ProjectBrowsable)m_ParentBrowsable).InnerBrowsable).Where(entry => entry.ObjectGuid != objectGuid).Where(entry => m_WorkspaceStorageQueryHelper.ObjectLinkedToWorkspaceEntryExists(entry)).ToArray().Any())
				{
					return;
				}

				
                // An existing entry only gets its relative path replaced; no command is run on
                // that branch.
                if (workspace.TryGetWorkspaceEntryForObject(((ProjectBrowsable)m_ParentBrowsable).Guid, out var workspaceEntry))
                {
                    workspaceEntry.WorkspaceEntrySupportProvider.DataBindingSupport.RelativePathAdapter.PropertyValue = filePath.RelativePath;
				}
                else
                {
                    // The parent is put into the view model's retained browsables before the
                    // entry-creating command runs.
                    m_ViewModel.RetainedBrowsables.Retain(m_ParentBrowsable);

                    // The command processor comes from the working context found for the parent
                    // browsable.
                    var commandProcessor = new CommonServiceLoader(WorkingContext.FindWorkingContextForGivenObjects(new[] {m_ParentBrowsable})).LoadCommandProcessor();
                    new CreateWorkspaceEntryCommandData(m_ParentBrowsable, filePath, workspace).Execute(commandProcessor);
				}
			}
        }

        /// <summary>
        /// Sets the property value of the property adapter without firing the changed event.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetValueWithoutCommand(object value)
        {
            // Always throws, whatever the value.
            throw new NotSupportedException("This property adater doesn't support setting without a command.");
        }
        #endregion

        /// <summary>
        /// Converter for converting the value to the correct type
        /// </summary>
        public TypeConverter TypeConverter
        {
	        get { return TypeDescriptor.GetConverter(typeof (string)); }
        }

        #region TypeEditor
        /// <summary>
        /// Sets or Gets the UI Type Editor to use in OrtBindingPropertyEditor
        /// </summary>
        public object TypeEditor
        {
            get { return null; }
        }
        #endregion

        #region ReadOnly
        /// <summary>
        /// Gets a value indicating whether this WorkspaceFilePropertyAdapter is readonly.
        /// </summary>
        /// <value><c>false</c> .</value>
        public bool ReadOnly
        {
            // Read-only state is taken from the persistence layer on each read, so it can change
            // between reads.
            get { return m_ViewModel.CorePersistence.IsReadOnly; }
        }
        #endregion

        #region Browsable
        /// <summary>
        /// Gets a value indicating whether this <see cref="IPropertyAdapter"/> is browsable in the property grid.
        /// </summary>
        /// <value><c>true</c> if browsable; otherwise, <c>false</c>.</value>
        public bool Browsable
        {
            get { return true; }
        }
        #endregion

        #region Enable
        /// <summary>
        /// Gets a value indicating whether this <see cref="IPropertyAdapter"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enable
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// Gets the underlying object which owns this property
        /// </summary>
        public object PropertyOwner
        {
            get { return m_ParentBrowsable; }
        }

        /// <summary>
        /// Gets the name of the Property from the 'Owner'
        /// </summary>
        public string PropertyName
        {
            get { return "WorkspaceFile"; }
        }

		public object GetService(Type serviceType)
		{
			// The cast assumes the monitoring adapter also implements IServiceProvider; otherwise
			// it throws.
			return ((IServiceProvider) m_WorkspaceFileMonitoringAdapter).GetService(serviceType);
		}
	}
}
