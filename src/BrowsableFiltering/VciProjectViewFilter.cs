/*
 * Decides, for each browsable in the project view, whether it passes the filter mode fixed at
 * construction. The base GenericFilter calls MatchesFilter, and Clone copies the mode and guid.
 * Expression trees are not supported, so matching works only through MatchesFilter.
 */
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices.GenericBrowser.Extensions;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering
{
    /// <summary>
    /// VCI Filter specific to project view, filtering by the selected filter mode.
    /// </summary>
    internal class VciProjectViewFilter : GenericFilter
    {
        private readonly FilterMode m_FilterMode;

        public VciProjectViewFilter(FilterMode filterMode)
        {
            this.m_FilterMode = filterMode;
        }

        protected override bool MatchesFilter(IBrowsable browsable)
        {
            // The cast throws InvalidCastException for any browsable that is not a
            // ProjectBrowsable.
            ProjectBrowsable projectBrowsable = (ProjectBrowsable)browsable;

            switch (m_FilterMode)
            {
                case FilterMode.ShowAllObjects:
                    return true;
                case FilterMode.ShowLinkableObjects:
                    // Reads the "IsEnabledObject" entry from the browsable's property container
                    // and unboxes its value to bool.
                    return (bool)projectBrowsable.GetService<Basics.DataBinding.IPropertyContainer>()["IsEnabledObject"].PropertyValue;
                case FilterMode.ShowLinkedObjects:
                    // WorkspaceFilePath is the full-path adapter's value taken as ISafeFileInfo,
                    // and a non-null value counts as linked.
                    return projectBrowsable.WorkspaceFilePath != null;
                case FilterMode.ShowUnlinkedObjects:
                    return projectBrowsable.WorkspaceFilePath == null;
                default:
                    // Unknown modes let every browsable through, the same as ShowAllObjects.
                    return true;
            }
        }

        protected override object GetExpressionTree(IExpressionTreeGenerator treeGenerator)
        {
            throw new System.NotSupportedException();
        }

        protected override IBrowsingFilter Clone()
        {
            VciProjectViewFilter vciProjectViewFilter = new VciProjectViewFilter(this.m_FilterMode);
            this.CloneGuid(vciProjectViewFilter);
            return vciProjectViewFilter;
        }
    }
}
