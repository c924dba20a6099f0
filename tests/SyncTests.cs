/*
 * Checks how the compare status of project rows follows edits to project objects and to workspace
 * files. Also checks how the sync, link and unlink commands change the project, the files and the
 * status cells. Tests export Motors to get a linked, in-sync start, then edit the object with edit
 * or rewrite its file with BlockFile.Write. They then run a command and read cells through
 * TestHost.Cell on the UI thread. Changes to files are seen by the directory watcher, so those
 * checks poll with TestHost.Eventually.
 */
using System.IO;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;
using Xunit;

namespace Siemens.Automation.Vci.ViewModel.UI.Tests
{
    /// <summary>Edit, sync, link and unlink, and the status rules.</summary>
    public class SyncTests
    {
        [Fact]
        public void EditTurnsTheStatusOutOfSync()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");

                // Changes only the object in the project; the exported file keeps the old content.
                host.Run("edit Motors/Pump \"pump changed\"");

                Assert.Equal("OutOfSync", host.Cell("Motors/Pump", "Status"));
                // Conveyor was not edited, so the status changes per object and not for the whole
                // group.
                Assert.Equal("InSync", host.Cell("Motors/Conveyor", "Status"));
            }
        }

        [Fact]
        public void SyncToWorkspaceWritesTheChangedObjectAndReturnsToInSync()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("edit Motors/Pump \"pump changed\"");
                host.Cell("Motors", "Status"); // the group row was shown before the sync

                var output = host.Run("sync-to-workspace Motors");

                // The discarded out value is the block name; only the content is compared with the
                // edit.
                BlockFile.TryRead(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml"), out _, out var content);
                Assert.Equal("pump changed", content);
                Assert.Equal("InSync", host.Cell("Motors/Pump", "Status"));
                Assert.Equal("InSync", host.Cell("Motors", "Status"));
                Assert.DoesNotContain("Conveyor", output);
                // Only Pump differed, so Conveyor is not named and the count is 1.
                Assert.Contains("SyncComplete 1", output);
            }
        }

        /// <summary>A folder where the block's file belongs makes the write fail; the command reports that error.</summary>
        [Theory]
        [InlineData("export Motors")]
        [InlineData("sync-to-workspace Motors")]
        [InlineData("execute-actions Motors")]
        public void AFailedWriteFailsTheCommand(string command)
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("edit Motors/Pump \"pump changed\"");
                // After the edit Pump differs from its file, so each command in the theory has
                // something to write for it.
                host.Run("set-export Motors");
                File.Delete(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml"));
                // A folder now stands at the file's path, so writing Pump.xml fails whichever
                // command tries it.
                Directory.CreateDirectory(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml"));

                host.Run(command);

                Assert.Equal(CommandReturnCodes.Error, host.Host.LastResult.ReturnCode);
                Assert.Contains("Pump.xml", host.Host.LastResult.Exception.Message);
            }
        }

        [Fact]
        public void SyncToProjectReadsTheChangedFileBackAndReturnsToInSync()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                // Written outside the host, so the status turns only once the watcher reports the
                // change; hence the polling.
                BlockFile.Write(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml"), "Pump", "pump from file");
                Assert.True(TestHost.Eventually(() => host.Cell("Motors/Pump", "Status") == "OutOfSync"));

                var output = host.Run("sync-to-project Motors");

                Assert.Equal("pump from file", host.Host.Project.Find("Motors/Pump").Content);
                Assert.Equal("InSync", host.Cell("Motors/Pump", "Status"));
                Assert.Equal("InSync", host.Cell("Motors", "Status"));
                Assert.Contains("SyncComplete 1", output);
            }
        }

        /// <summary>InSync (status column) and Equal (sync commands) are one state: nothing to sync.</summary>
        [Theory]
        [InlineData("sync-to-workspace Motors")]
        [InlineData("sync-to-project Motors")]
        public void UnchangedObjectsAreNotSynced(string command)
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");

                // Right after the export, project and files are equal, so neither direction has
                // anything to write or report.
                var output = host.Run(command);

                Assert.DoesNotContain("Pump", output);
                Assert.DoesNotContain("SyncComplete", output);
            }
        }

        /// <summary>Either cell links an unlinked object or moves a linked one to the new path.</summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("", true)]
        [InlineData(" WorkspacePath", false)]
        [InlineData(" WorkspacePath", true)]
        public void LinkSetsTheWorkspacePath(string cell, bool linkedBefore)
        {
            using (var host = new TestHost())
            {
                if (linkedBefore)
                {
                    host.Run("export Motors");
                }

                host.Run("link Motors/Pump Other/Pump.xml" + cell);

                Assert.Equal("Other/Pump.xml", host.Cell("Motors/Pump", "WorkspacePath"));
                // No file exists at Other/Pump.xml, so the newly linked row shows NoWorkspaceFile.
                Assert.Equal("NoWorkspaceFile", host.Cell("Motors/Pump", "Status"));
            }
        }

        [Fact]
        public void LinkRejectsABadPathWithItsMessage()
        {
            using (var host = new TestHost())
            {
                var output = host.Run("link Motors/Pump Motors/P*mp.xml WorkspacePath");

                Assert.Contains("rejected: The path contains characters that are not allowed", output);
                // Pump was never linked in this test, so after the rejection its path stays empty.
                Assert.Equal("", host.Cell("Motors/Pump", "WorkspacePath"));
            }
        }

        [Fact]
        public void UnlinkRemovesTheEntriesAndKeepsTheFiles()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");

                // Unlinking the group removes the entries of all its children, leaving the
                // workspace with none.
                host.Run("unlink Motors");

                Assert.Empty(host.Host.Workspace.Entries);
                Assert.True(File.Exists(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml")));
                Assert.Equal("", host.Cell("Motors/Pump", "WorkspacePath"));
                Assert.Equal("", host.Cell("Motors/Pump", "WorkspaceFile"));
                Assert.Equal("", host.Cell("Motors/Pump", "Status"));
                Assert.Equal("", host.Cell("Motors", "Status"));
            }
        }

        /// <summary>
        /// The leaf's status (state, project changed, file changed) and the group's aggregate
        /// (one child not in sync makes a plain OutOfSync).
        /// </summary>
        [Theory]
        [InlineData(false, false, false, SyncState.InSync, false, false, SyncState.InSync)]
        [InlineData(true, false, false, SyncState.NoWorkspaceFile, false, false, SyncState.OutOfSync)]
        [InlineData(false, true, false, SyncState.OutOfSync, false, true, SyncState.OutOfSync)]
        [InlineData(false, false, true, SyncState.OutOfSync, true, false, SyncState.OutOfSync)]
        [InlineData(false, true, true, SyncState.OutOfSync, true, true, SyncState.OutOfSync)]
        public void StatusRules(bool deleteFile, bool changeFile, bool changeObject,
            SyncState state, bool projectChanged, bool fileChanged, SyncState groupState)
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                var file = Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml");
                if (deleteFile)
                {
                    File.Delete(file);
                }
                if (changeFile)
                {
                    BlockFile.Write(file, "Pump", "pump from file");
                }
                if (changeObject)
                {
                    host.Run("edit Motors/Pump \"pump changed\"");
                }

                var expected = new CompareStatus(state, projectChanged, fileChanged);
                // Polls because file changes arrive through the watcher; on failure the message
                // shows the status actually read.
                Assert.True(TestHost.Eventually(() => Equals(Status(host, "Motors/Pump"), expected)), "status " + Status(host, "Motors/Pump"));
                // Value throws if the group row has no CompareStatus, which fails the test.
                Assert.Equal(groupState, Status(host, "Motors").Value.SyncState);
            }
        }

        /// <summary>
        /// Reads the raw Status property on the UI thread instead of the printed cell, so all three
        /// parts of CompareStatus can be compared; "as" yields null when the value is not a
        /// CompareStatus.
        /// </summary>
        private static CompareStatus? Status(TestHost host, string path)
        {
            CompareStatus? status = null;
            host.Host.Ui.Run(() => status = host.Host.ProjectRow(path).AccessService<IPropertyContainer>()["Status"].PropertyValue as CompareStatus?);
            return status;
        }
    }
}
