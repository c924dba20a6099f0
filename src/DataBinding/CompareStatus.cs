namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding
{
    /// <summary>
    /// The status of a linked object: its sync state and which side changed since the last export
    /// or import.
    /// </summary>
    public struct CompareStatus
    {
        public CompareStatus(SyncState syncState, bool projectObjectChanged, bool workspaceObjectChanged)
        {
            SyncState = syncState;
            ProjectObjectChanged = projectObjectChanged;
            WorkspaceObjectChanged = workspaceObjectChanged;
        }

        public SyncState SyncState { get; }

        public bool ProjectObjectChanged { get; }

        public bool WorkspaceObjectChanged { get; }

        /// <summary>
        /// The state's name; InSync is always shown as InSync, not under its alias.
        /// </summary>
        public override string ToString()
        {
            return SyncState == SyncState.InSync ? nameof(SyncState.InSync) : SyncState.ToString();
        }
    }
}
