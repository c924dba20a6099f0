/*
 * Two refresh event kinds: PreRefresh and PostRefresh.
 */
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.ProjectRefresh
{
    [Private]
    enum RefreshEventType
    {
        PreRefresh,
        PostRefresh,
    }
}
