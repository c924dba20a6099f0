using System;

namespace Siemens.Automation.Vci.ViewModel.UI.ProjectRefresh
{
    /// <summary>
    /// Event data carrying one refresh event type, fixed at construction and read-only afterwards.
    /// </summary>
    internal class ProjectRefreshEventArgs : EventArgs
    {
        private readonly RefreshEventType m_RefreshEventType;

        internal RefreshEventType RefreshEventType { get { return m_RefreshEventType; } }

        internal ProjectRefreshEventArgs(RefreshEventType refreshEventType)
        {
            m_RefreshEventType = refreshEventType;
        }
    }
}
