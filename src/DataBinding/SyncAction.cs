namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding
{
    /// <summary>
    /// The action planned for a project object in the action column. None (nothing stored) and
    /// NoAction (what the user picks) are one value, so the column offers three choices.
    /// </summary>
    public enum SyncAction
    {
        None = 0,
        NoAction = None,
        Import = 1,
        Export = 2
    }
}
