/*
 * Each test builds a fresh TestHost inside a using block, drives it through text commands with
 * Run, and reads back the Action and Status cells of project rows. Exporting Motors links
 * Motors/Pump and Motors/Conveyor, while Valves/Inlet is never exported and serves as the unlinked
 * control row. Some tests step onto the UI thread with Host.Ui.Run to subscribe to a cell or set a
 * property directly, so that the reads happen right after the change.
 */
using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Client.BL;
using Xunit;

namespace Siemens.Automation.Vci.ViewModel.UI.Tests
{
    /// <summary>The Action column and the action commands.</summary>
    public class ActionTests
    {
        [Fact]
        public void ActionCellStoresTheRowsActionAndOtherRowsHearIt()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                var conveyorUpdates = 0;
                // The handler is attached before the action command runs, so the counter only
                // counts notifications raised by that later command.
                host.Host.Ui.Run(() => host.Host.ProjectRow("Motors/Conveyor").AccessService<IPropertyContainer>()["Action"]
                    .PropertyChanged += (sender, e) => conveyorUpdates++);

                host.Run("action Motors/Pump Export");

                Assert.Equal("Export", host.Cell("Motors/Pump", "Action"));
                Assert.Equal("NoAction", host.Cell("Motors/Conveyor", "Action"));
                // Conveyor's value stays NoAction, yet its cell must still be notified when Pump's
                // action changes.
                Assert.True(conveyorUpdates > 0);
            }
        }

        /// <summary>An object that is no longer enabled for version control gets a disabled action cell and a refreshed path cell.</summary>
        [Fact]
        public void DisablingAnObjectDisablesItsActionCellAndRefreshesItsPathCell()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                var pathUpdates = 0;
                var actionEnabled = true;

                host.Host.Ui.Run(() =>
                {
                    var cells = host.Host.ProjectRow("Motors/Pump").AccessService<IPropertyContainer>();
                    // Only notifications with UpdateControlState set are counted, so plain value
                    // changes of the path cell do not make the test pass.
                    cells["WorkspacePath"].PropertyChanged += (sender, e) => pathUpdates += e.UpdateControlState ? 1 : 0;
                    cells["IsEnabledObject"].PropertyValue = false;
                    // Enable is read in the same UI call as the property set, so it reflects the
                    // state right after disabling.
                    actionEnabled = cells["Action"].Enable;
                });

                Assert.True(pathUpdates > 0);
                Assert.False(actionEnabled);
            }
        }

        [Fact]
        public void ActionIsNotStoredForAnUnlinkedRow()
        {
            using (var host = new TestHost())
            {
                host.Run("action Valves/Inlet Export");

                // An unlinked row shows an empty string, not NoAction, because the action is never
                // stored for it.
                Assert.Equal("", host.Cell("Valves/Inlet", "Action"));
            }
        }

        /// <summary>Every linked leaf under the selection gets the action; unlinked ones none.</summary>
        [Theory]
        [InlineData("set-export Motors Valves", "Export")]
        [InlineData("set-import Motors Valves", "Import")]
        public void SetExportAndSetImportReachEveryLinkedLeaf(string command, string action)
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");

                host.Run(command);

                Assert.Equal(action, host.Cell("Motors/Conveyor", "Action"));
                Assert.Equal(action, host.Cell("Motors/Pump", "Action"));
                // Valves was part of the selection, but Inlet under it was never exported, so it
                // stays empty.
                Assert.Equal("", host.Cell("Valves/Inlet", "Action"));
            }
        }

        /// <summary>set-actions-changed skips the leaves that are in sync.</summary>
        [Theory]
        [InlineData("set-actions", "Import")]
        [InlineData("set-actions-changed", "NoAction")]
        public void SetActionsAndSetActionsChanged(string verb, string conveyorAction)
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                // After the export both blocks are in sync, and the edit makes only Pump differ
                // from its file. So set-actions marks both rows Import, while set-actions-changed
                // marks Pump alone and leaves Conveyor at NoAction.
                host.Run("edit Motors/Pump \"pump changed\"");

                host.Run(verb + " Import Motors");

                Assert.Equal("Import", host.Cell("Motors/Pump", "Action"));
                Assert.Equal(conveyorAction, host.Cell("Motors/Conveyor", "Action"));
            }
        }

        [Fact]
        public void ResetActionsClearsTheSelectedRowsOnly()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("set-export Motors");

                host.Run("reset-actions Motors/Pump");

                // Conveyor keeps the Export that set-export gave it, which proves the reset
                // touched only the selected row.
                Assert.Equal("NoAction", host.Cell("Motors/Pump", "Action"));
                Assert.Equal("Export", host.Cell("Motors/Conveyor", "Action"));
            }
        }

        [Fact]
        public void ExecuteActionsExportsAndImportsThePlannedRows()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("edit Motors/Pump \"pump changed\"");
                // The file now differs from the project in the opposite direction to Pump: Pump's
                // change is in the project and Conveyor's is on disk.
                BlockFile.Write(Path.Combine(host.WorkspaceFolder, "Motors", "Conveyor.xml"), "Conveyor", "conveyor from file");
                host.Run("action Motors/Pump Export");
                host.Run("action Motors/Conveyor Import");

                var output = host.Run("execute-actions Motors");

                BlockFile.TryRead(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml"), out _, out var pumpFile);
                Assert.Equal("pump changed", pumpFile);
                Assert.Equal("conveyor from file", host.Host.Project.Find("Motors/Conveyor").Content);
                Assert.Equal("InSync", host.Cell("Motors", "Status"));
                // Two rows carried an action, so the completion message reports 2.
                Assert.Contains("SyncComplete 2", output);
            }
        }

        [Fact]
        public void ExecuteActionsLeavesNoActionRowsAlone()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("edit Motors/Pump \"pump changed\"");
                host.Run("set-export Motors");
                // set-export gives both rows Export, and Pump is then reset, so only Conveyor is
                // synced. Pump's edit is never written, which is why it stays OutOfSync.
                host.Run("action Motors/Pump NoAction");

                var output = host.Run("execute-actions Motors");

                Assert.DoesNotContain("Motors/Pump", output);
                Assert.Contains("Exported Motors/Conveyor", output);
                Assert.Equal("OutOfSync", host.Cell("Motors/Pump", "Status"));
            }
        }
    }
}
