/*
 * The drag and drop tests mostly use the host's export, import and move commands and check the
 * files on disk, the WorkspacePath and Status cells, and the output text. Where no text command
 * exists, a test calls the clipboard services of the rows directly on the UI thread: a drag whose
 * target vanishes, and the paste state. The project holds Motors (Pump, Conveyor) and Valves
 * (Inlet), and each export writes one .xml file per block under a folder named after its group.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.Basics;
using Xunit;

namespace Siemens.Automation.Vci.ViewModel.UI.Tests
{
    /// <summary>Drag and drop: export, import and moves inside the workspace, and the rules that refuse a drop.</summary>
    public class DragDropTests
    {
        [Fact]
        public void ExportWritesOneFilePerBlockAndLinksTheRows()
        {
            using (var host = new TestHost())
            {
                var output = host.Run("export Motors");

                Assert.True(File.Exists(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml")));
                // WorkspacePath is relative to the workspace folder and uses forward slashes.
                Assert.Equal("Motors/Pump.xml", host.Cell("Motors/Pump", "WorkspacePath"));
                Assert.Equal("InSync", host.Cell("Motors/Pump", "Status"));
                Assert.Contains("ExportCompletedSuccessfully", output);
            }
        }

        [Fact]
        public void ImportCreatesTheBlockUnderTheGroupAndLinksIt()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                // From here on, bare file names such as Pump.xml are taken from the workspace
                // view's current folder, Motors.
                host.Run("cd Motors");

                var output = host.Run("import Pump.xml -> Valves");

                Assert.Equal("pump logic", host.Host.Project.Find("Valves/Pump").Content);
                // The imported block links to the file it came from, so its path still names the
                // Motors folder.
                Assert.Equal("Motors/Pump.xml", host.Cell("Valves/Pump", "WorkspacePath"));
                Assert.Equal("InSync", host.Cell("Valves/Pump", "Status"));
                Assert.Contains("ImportCompletedSuccessfully", output);
            }
        }

        [Fact]
        public void ExportOfAGroupTogetherWithOneOfItsBlocksExportsEachBlockOnce()
        {
            using (var host = new TestHost())
            {
                var output = host.Run("export Motors Motors/Pump");

                Assert.Equal("Motors/Pump.xml", host.Cell("Motors/Pump", "WorkspacePath"));
                // Pump is selected both on its own and through its group, yet the count is 2 (Pump
                // and Conveyor), not 3.
                Assert.Contains("ExportCompletedSuccessfully 2", output);
            }
        }

        [Fact]
        public void ImportOntoAGroupDeletedSinceTheDragFails()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("cd Motors");
                CommandResult result = null;

                host.Host.Ui.Run(() =>
                {
                    // The target row is fetched before its object is deleted, so the drop lands on
                    // a row whose object is gone.
                    var target = host.Host.ProjectRow("Valves");
                    var cache = new FormatterCache();
                    host.Host.WorkspaceRow("Pump.xml").AccessService<IClipboardSource>().DoBeginDrag(cache);
                    host.Host.Project.Find("Valves").Delete();
                    target.AccessService<IClipboardTarget>().DoDragDrop(target, null, new DragEventArgs(null, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None),
                        cache, PasteBehaviour.Default, MouseButton.Left, null);
                    // The drop's outcome is not returned by DoDragDrop, so it is read from the
                    // default clipboard target's LastResult.
                    result = host.Host.Clipboard.DefaultClipboardTarget.LastResult;
                });

                Assert.Equal(CommandReturnCodes.Error, result.ReturnCode);
                Assert.NotNull(result.Exception);
            }
        }

        [Fact]
        public void MoveMovesFilesAndFoldersOnDiskAndTheViewFollows()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                Directory.CreateDirectory(Path.Combine(host.WorkspaceFolder, "Motors", "Sub"));
                host.Run("cd Motors");

                // The view is in Motors, so ".." is the workspace root, and both the file and the
                // folder move there.
                host.Run("move Pump.xml Sub -> ..");

                Assert.True(File.Exists(Path.Combine(host.WorkspaceFolder, "Pump.xml")));
                Assert.True(Directory.Exists(Path.Combine(host.WorkspaceFolder, "Sub")));
                Assert.False(File.Exists(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml")));
                // The view is checked repeatedly through Eventually rather than once, since it may
                // catch up with the disk only some time after the move.
                Assert.True(TestHost.Eventually(() =>
                {
                    var view = host.Run("show workspace");
                    return !view.Contains("Pump.xml") && !view.Contains("Sub");
                }));
            }
        }

        [Theory]
        [InlineData("/", false)]
        [InlineData("Valves/Inlet", true)]
        public void ExportDropOfTheProjectItselfOrIntoAVanishedFolderIsRefused(string source, bool folderVanished)
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("cd Motors");
                if (folderVanished)
                {
                    // The workspace view is still inside Motors when its folder is deleted beneath
                    // it.
                    Directory.Delete(Path.Combine(host.WorkspaceFolder, "Motors"), true);
                }

                Assert.Contains("drop not allowed here", host.Run("export " + source));
                // In both cases Inlet must stay unlinked, so a refused drop leaves no partial
                // export behind.
                Assert.Equal("", host.Cell("Valves/Inlet", "WorkspacePath"));
            }
        }

        [Fact]
        public void PasteIsDisabledOnBothViews()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                var enabled = new List<bool>();

                host.Host.Ui.Run(() =>
                {
                    foreach (var row in new[] { host.Host.ProjectRow("Motors/Pump"), host.Host.WorkspaceRow("Motors") })
                    {
                        var update = new CommandUIUpdate();
                        row.AccessService<IClipboardTarget>().DoPasteUpdateUI(new Command("Paste", row), update);
                        enabled.Add(update.Enabled);
                    }
                });

                // The project row and the workspace row must both report paste as disabled.
                Assert.Equal(new[] { false, false }, enabled);
            }
        }
    }
}
