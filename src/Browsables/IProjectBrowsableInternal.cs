using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.Browsables
{
    /// <summary>
    /// What the aggregated status of a group reads from the project rows below it.
    /// </summary>
    [Private]
    internal interface IProjectBrowsableInternal
    {
        IPropertyAdapter GetStatusPropertyAdapter();
    }
}
