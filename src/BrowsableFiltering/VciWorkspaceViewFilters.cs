/*
 * Filters workspace-view browsables by whether their files are connected to workspace entries.
 * Non-file browsables always match. For a file browsable, the filter resolves the workspace from
 * the view model and finds its working context. It then expresses the file's path relative to the
 * workspace root and asks the storage query helper for the entries connected to that file. The
 * filter can only be evaluated item by item, because it supplies no expression tree.
 */
using System;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.Extensions;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering
{
    [InternalUse]
    enum FilterMode
    {
        ShowAllObjects,
        /// <summary>
        /// MatchesFilter has no branch for this mode, so file browsables fall through to false.
        /// </summary>
        ShowLinkableObjects,
        ShowLinkedObjects,
        ShowUnlinkedObjects
    }

    internal class VciWorkspaceViewFilter : GenericFilter
    {
        private readonly FilterMode m_FilterMode;
        private readonly IVciViewModel m_VciViewModel;

        public VciWorkspaceViewFilter(FilterMode filterMode, IVciViewModel vciViewModel)
        {
            m_VciViewModel = vciViewModel;
            m_FilterMode = filterMode;
        }

        /// <summary>
        /// Example: in ShowLinkedObjects, a file with a non-blank object name and two connected
        /// entries matches. The same file with no entries matches only in ShowUnlinkedObjects.
        /// </summary>
        protected override bool MatchesFilter(IBrowsable browsable)
        {
            var fileBrowsable = browsable as FileBrowsable;
            if (fileBrowsable == null || m_FilterMode == FilterMode.ShowAllObjects)
                return true;

            // The view model must implement IVciViewModelInternal, or the cast throws. The working
            // context and entries are looked up anew on every call.
            IWorkspace workspace = ((IVciViewModelInternal)m_VciViewModel).Workspace;
            var coreObject = workspace.GetService<ObjectFrame.ICoreObject>();
            IWorkingContext workingContext = WorkingContext.FindWorkingContextForGivenObjects(new[] { coreObject });

            IWorkspaceEntry[] parentWorkspaceEntries = GetWorkspaceEntries(fileBrowsable, workingContext, workspace);

            if (m_FilterMode == FilterMode.ShowLinkedObjects)
                return IsFileCompatible(fileBrowsable) && parentWorkspaceEntries.Length > 0;
            else if (m_FilterMode == FilterMode.ShowUnlinkedObjects)
                return IsFileCompatible(fileBrowsable) && parentWorkspaceEntries.Length == 0;

            return false;
        }

        protected override object GetExpressionTree(IExpressionTreeGenerator treeGenerator)
        {
            // Any attempt to build a query expression from this filter throws.
            throw new NotSupportedException();
        }

        protected override IBrowsingFilter Clone()
        {
            var clone = new VciWorkspaceViewFilter(m_FilterMode, m_VciViewModel);
            // The clone shares the mode and view model, and CloneGuid carries the GUID over as
            // well.
            CloneGuid(clone);
            return clone;
        }

        private IWorkspaceEntry[] GetWorkspaceEntries(FileBrowsable browsable, IWorkingContext workingContext, IWorkspace workspace)
        {
            var storageQueryHelper = workingContext.DlcResolver.Get<IWorkspaceStorageQueryHelper>();

            ISafeRelativeFilePath parentRelativePath = GetSafeRelativeFilePath(browsable, workspace);
            return storageQueryHelper.GetAllWorkspaceEntriesConnectedToFile(parentRelativePath, workspace);
        }

        private ISafeRelativeFilePath GetSafeRelativeFilePath(FileBrowsable browsable, IWorkspace workspace)
        {
            // Combines the file's directory and name into a full file path, reads the root path as
            // a string from the workspace's root-path adapter, then expresses the file relative to
            // that root.
            var filePath = SafeRelativeFilePath.Create(browsable.ParsedFile.FileInfo.Name);
            ISafeFileInfo child;
            SafeFileInfo.TryCreate(browsable.ParsedFile.FileInfo.Directory, filePath, out child);

            ISafeDirectoryInfo rootPath;
            SafeDirectoryInfo.TryCreate((string)workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyValue, out rootPath);

            ISafeRelativeFilePath safeRelativeFilePath;
            SafeRelativeFilePath.TryCreate(child, rootPath, out safeRelativeFilePath);
            return safeRelativeFilePath;
        }

        private bool IsFileCompatible(FileBrowsable fileBrowsable)
        {
            // A file counts as compatible only if its parsed object name has at least one
            // non-whitespace character.
            return !string.IsNullOrWhiteSpace(fileBrowsable.ParsedFile.ObjectName);
        }
    }
}
