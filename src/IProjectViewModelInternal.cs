/*
 * Internal view-model contract that returns the project's browsable collection and declares
 * PreRefresh and PostRefresh hooks, plus a Refreshed event carrying ProjectRefreshEventArgs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    interface IProjectViewModelInternal
    {
        IBrowsableCollection GetBrowsables();
        event Action<object, ProjectRefresh.ProjectRefreshEventArgs> Refreshed;
        void PreRefresh();
        void PostRefresh();
    }
}
