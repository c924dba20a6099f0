namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding
{
    /// <summary>
    /// How a linked project object compares with its workspace file. InSync (status column) and
    /// Equal (sync commands) are one state under two names.
    /// </summary>
    public enum SyncState
    {
        Linked,
        InSync,
        Equal = InSync,
        InComparing,
        NotInSync,
        OutOfSync,
        NoWorkspaceFile
    }
}
