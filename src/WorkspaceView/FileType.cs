namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView
{
    /// <summary>
    /// The kind of a row in the workspace view.
    /// </summary>
    public enum FileType
    {
        File,
        Directory,
        ParentDirectory,
        MissingOrInvalidFolder
    }
}
