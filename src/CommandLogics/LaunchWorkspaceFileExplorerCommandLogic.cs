/*
 * Opens Windows Explorer on the current workspace folder and selects the browsed files and
 * subfolders from the command data, if there are any. Execute reads the folder from the workspace
 * path adapter. OpenFolderAndSelectItem turns each file or subfolder browsable into a
 * FileSystemInfo, then builds shell item ID lists for them with ILCreateFromPathW. It calls
 * SHOpenFolderAndSelectItems, or, with nothing to select, ShellExecuteEx with the "explore" verb
 * through OpenFolderNoSelection, and frees every ID list with ILFree afterwards. Both branches
 * fold into one integer where zero means success. OnUpdateCommandUi applies the same empty-path
 * test as Execute, so the command is disabled in exactly the case where Execute would return an
 * error at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.Vci.Util.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    internal class LaunchWorkspaceFileExplorerCommandLogic : CommandLogicBase<LaunchWorkspaceFileExplorerCommandData>
    {
        /// <summary>
        /// Mirrors the fMask flags of SHELLEXECUTEINFO; only SEE_MASK_INVOKEIDLIST is used here,
        /// and some names alias others (SEE_MASK_FLAG_DDEWAIT equals SEE_MASK_NOASYNC).
        /// </summary>
        [FlagsAttribute]
        public enum ShellExecuteMaskFlags : uint
        {
            SEE_MASK_DEFAULT = 0x00000000,
            SEE_MASK_CLASSNAME = 0x00000001,
            SEE_MASK_CLASSKEY = 0x00000003,
            SEE_MASK_IDLIST = 0x00000004,
            SEE_MASK_INVOKEIDLIST = 0x0000000C,
            SEE_MASK_HOTKEY = 0x00000020,
            SEE_MASK_NOCLOSEPROCESS = 0x00000040,
            SEE_MASK_CONNECTNETDRV = 0x00000080,
            SEE_MASK_NOASYNC = 0x00000100,
            SEE_MASK_FLAG_DDEWAIT = SEE_MASK_NOASYNC,
            SEE_MASK_DOENVSUBST = 0x00000200,
            SEE_MASK_FLAG_NO_UI = 0x00000400,
            SEE_MASK_UNICODE = 0x00004000,
            SEE_MASK_NO_CONSOLE = 0x00008000,
            SEE_MASK_ASYNCOK = 0x00100000,
            SEE_MASK_HMONITOR = 0x00200000,
            SEE_MASK_NOZONECHECKS = 0x00800000,
            SEE_MASK_NOQUERYCLASSSTORE = 0x01000000,
            SEE_MASK_WAITFORINPUTIDLE = 0x02000000,
            SEE_MASK_FLAG_LOG_USAGE = 0x04000000,
        }

        /// <summary>
        /// Mirrors the nShow values; several names share a value (SW_NORMAL and SW_SHOWNORMAL are
        /// both 1, SW_MAX equals SW_FORCEMINIMIZE), and only SW_SHOW is used.
        /// </summary>
        public enum ShowCommands : int
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11
        }

        /// <summary>
        /// Managed copy of the Win32 SHELLEXECUTEINFO. Field order and CharSet.Auto must match
        /// ShellExecuteEx's CharSet.Auto, so the strings are marshaled at the width the native
        /// function expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHELLEXECUTEINFO
        {
            /// <summary>
            /// Must hold the marshaled size of the struct before the call; OpenFolderNoSelection
            /// sets it from Marshal.SizeOf.
            /// </summary>
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        /// <summary>
        /// Typed copies of the enum values, so they can be assigned to the struct's int and uint
        /// fields without casts at the point of use.
        /// </summary>
        private const int SW_SHOW = (int)ShowCommands.SW_SHOW;
        private const uint SEE_MASK_INVOKEIDLIST = (uint)ShellExecuteMaskFlags.SEE_MASK_INVOKEIDLIST;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        /// <summary>
        /// Returns a shell-allocated absolute item ID list, which the caller must release with
        /// ILFree.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr ILCreateFromPathW([MarshalAs(UnmanagedType.LPWStr)] string pszPath);

        /// <summary>
        /// Returns an HRESULT where 0 is S_OK. SizeParamIndex = 1 tells the marshaler that the
        /// apidl array length is the cild argument.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, int cild, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysUInt, SizeParamIndex = 1)] IntPtr[] apidl, int dwFlags);

        [DllImport("shell32.dll")]
        static extern void ILFree(IntPtr pidl);

        public LaunchWorkspaceFileExplorerCommandLogic(LaunchWorkspaceFileExplorerCommandData commandData) : base(commandData)
        {

        }

        internal static bool IsResponsible(ICommand command)
        {
            return command.CommandID == LaunchWorkspaceFileExplorerCommandData.CommandId;
        }

        protected override bool OnUpdateCommandUi(ICommandUIUpdate commandUiUpdate)
        {
            if (null == commandUiUpdate)
            {
                throw new ArgumentNullException("commandUiUpdate");
            }

            // Disable command if no workspace config exists for the current document.

            if (string.IsNullOrEmpty(CommandData.VciViewModel.WorkspaceViewModel.GetWorkspacePathPropertyAdapter().PropertyValue as string))
            {
                commandUiUpdate.Enabled = false;
                return true;
            }

            commandUiUpdate.Enabled = true;
            return true;
        }

        public override CommandResult Execute()
        {
            // A non-string PropertyValue becomes null through "as", and then counts as empty.
            var currentPathFolder = CommandData.VciViewModel.WorkspaceViewModel.GetWorkspacePathPropertyAdapter().PropertyValue as string;
            if (string.IsNullOrEmpty(currentPathFolder))
            {
                // No user exception here, unlike the shell-failure case below.
                return new CommandResult(CommandReturnCodes.Error);
            }

            if (!OpenFolderAndSelectItem(currentPathFolder, CommandData.SelectFilesAndFolders))
            {
                // Any nonzero result from the shell call ends up as this localized user error.
                return new CommandResult(CommandReturnCodes.Error, new UserException("Siemens.Automation.Vci.ViewModel", "FailedToLaunchWorkspaceFileExplorer"));
            }

            return new CommandResult(CommandReturnCodes.OK);
        }

        [SuppressMessage("Siemens.Automation.PortableCodeAnalyzer", "SI0017:InteropWithOs", Justification = "Using unmanaged code for opening explorer to highlight a specific item.")]
        public bool OpenFolderAndSelectItem(string currentDirectory, IBrowsable[] selectedItems)
        {
            if (currentDirectory == null)
            {
                throw new ArgumentNullException("currentDirectory");
            }
            
            if (null == selectedItems)
            {
                throw new ArgumentNullException("selectedItems");
            }

            // Items that are neither FileBrowsable nor SubfolderBrowsable are skipped, so they add
            // nothing to the selection.
            IList<FileSystemInfo> explorerItems = new List<FileSystemInfo>();
            foreach (var selectedItem in CommandData.SelectFilesAndFolders)
            {
                if (selectedItem is FileBrowsable)
                {
                    explorerItems.Add(((FileBrowsable)selectedItem).ParsedFile.FileInfo.FileInfo);
                }
                else if (selectedItem is SubfolderBrowsable)
                {
                    explorerItems.Add(((SubfolderBrowsable)selectedItem).Directory.DirectoryInfo);
                }
            }

            // One ID list per collected item, in the same order; the array length equals
            // explorerItems.Count, which is passed as cild.
            IntPtr[] workspaceItemsPointerList = explorerItems.Select(item => ILCreateFromPathW(item.FullName)).ToArray();
            IntPtr openedFolderPointer = ILCreateFromPathW(currentDirectory);

            var result = 0;
            // For example, two selected files give cild = 2 and two ID lists; an empty selection
            // takes the ShellExecuteEx path instead.
            if (explorerItems.Count > 0)
            {
                result = SHOpenFolderAndSelectItems(openedFolderPointer, explorerItems.Count, workspaceItemsPointerList, 0);
            }
            else
            {
                // Maps the BOOL result onto the HRESULT convention (true becomes 0, false becomes
                // 1), so the single test below serves both branches.
                result = OpenFolderNoSelection(openedFolderPointer) ? 0 : 1;
            }
            // free the item id list
            ILFree(openedFolderPointer);
            // The ID lists are freed only after the shell call has returned, because the call
            // reads them; they are freed whether it succeeded or not.
            foreach (var workspaceItemPtr in workspaceItemsPointerList)
            {
                ILFree(workspaceItemPtr);
            }

            // Only exactly zero counts as success, so any other HRESULT value returns false.
            if (result == 0)
            {
                return true;
            }

            return false;
        }

        [SuppressMessage("Siemens.Automation.PortableCodeAnalyzer", "SI0017:InteropWithOs", Justification = "Using unmanaged code for opening explorer to highlight a specific item.")]
        private bool OpenFolderNoSelection(IntPtr folderToOpen)
        {
            // A new struct starts zeroed, so the unused handle and string fields go to the shell
            // as zero or null.
            var info = new SHELLEXECUTEINFO();
            info.cbSize = Marshal.SizeOf(info);
            // SEE_MASK_INVOKEIDLIST makes ShellExecuteEx use lpIDList instead of lpFile, which
            // stays null.
            info.fMask = SEE_MASK_INVOKEIDLIST;
            info.lpVerb = "explore";
            info.lpIDList = folderToOpen;
            info.nShow = SW_SHOW;

            // Returns true on success; OpenFolderAndSelectItem frees folderToOpen after this
            // returns.
            return ShellExecuteEx(ref info);
        }

        /// <summary>
        /// The description is looked up by the key "CommandDescription" together with the concrete
        /// command type.
        /// </summary>
        public override MultiLanguageString GetDescription()
        {
            return new MultiLanguageString("CommandDescription", GetType());
        }
    }
}
