/*
 * Turns the current directory held by a shared adapter into a directory object for use as a
 * default clipboard target. The class binds no properties of its own.
 */
using System.Collections;
using System.Collections.Generic;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
    /// <summary>
    /// Represents the default target
    /// </summary>
    [Private]
    internal class DefaultClipboardTargetBrowsable : BrowsableBase
    {
        private readonly CurrentDirectoryPropertyAdapter m_CurrentDirectoryPropertyAdapter;

        internal ISafeDirectoryInfo CurrentDirectory
        {
            get
            {
                // Runs on every get, so it follows the adapter's current value. It returns null
                // when the value is null or empty or when TryCreate rejects it. The direct string
                // cast throws InvalidCastException for a non-string value.
                if (!string.IsNullOrEmpty((string)m_CurrentDirectoryPropertyAdapter.PropertyValue)
                    && SafeDirectoryInfo.TryCreate((string)m_CurrentDirectoryPropertyAdapter.PropertyValue, out ISafeDirectoryInfo currentDirectory))
                {
                    return currentDirectory;
                }

                return null;
            }
        }

        internal DefaultClipboardTargetBrowsable(CurrentDirectoryPropertyAdapter currentDirectoryPropertyAdapter, IVciViewModel vciViewModel)
            : base(vciViewModel)
        {
            m_CurrentDirectoryPropertyAdapter = currentDirectoryPropertyAdapter;
        }

        protected override IEnumerable<IPropertyAdapter> GetPropertyAdapters()
        {
            // Exposes no property adapters, so enumerating them yields nothing.
            yield break;
        }

        protected override string SingleTypeName => "DefaultTarget";

        protected override string PluralTypeName => "DefaultTargets";
    }
}
