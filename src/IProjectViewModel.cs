using System;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    /// <summary>
    /// The project side of the view model: the project's root and the browser that leads from it
    /// to the exportable objects and import targets.
    /// </summary>
    public interface IProjectViewModel : IDisposable
    {
        IBrowsable RootBrowsable { get; }

        IGenericBrowser GenericBrowser { get; }
    }
}
