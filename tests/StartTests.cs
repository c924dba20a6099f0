/*
 * Drives the example host through TestHost with typed commands and checks the printed text of the
 * project view and the workspace view. Each test gets a fresh temporary project with groups Motors
 * and Valves. Unless built with configure: false, it also gets a configured empty workspace
 * folder. Most tests run export Motors first so that workspace files exist, then read the views
 * back with show commands. The watcher test polls with TestHost.Eventually because file changes
 * reach the view asynchronously.
 */
using System;
using System.IO;
using Xunit;

namespace Siemens.Automation.Vci.ViewModel.UI.Tests
{
    /// <summary>The start: the two views, configure, navigation, refresh, the directory watcher and quit.</summary>
    public class StartTests
    {
        /// <summary>
        /// Builds the expected header line of the workspace view; for a folder /tmp/w on Linux it
        /// gives "folder: /tmp/w/" plus a newline. The trailing separator and newline mean a parent
        /// folder's line is not a substring of a subfolder's line, so the check pins the exact
        /// current folder.
        /// </summary>
        private static string FolderLine(string folder)
        {
            return "folder: " + folder + Path.DirectorySeparatorChar + Environment.NewLine;
        }

        [Fact]
        public void ShowProjectListsTheRowsWithTheirColumnsAndTheGroupsStatus()
        {
            using (var host = new TestHost())
            {
                // The project view is shown once before the export, so the later output shows rows
                // that already existed when the export changed them.
                host.Run("show project");
                host.Run("export Motors");

                var output = host.Run("show project");

                // (?m) makes ^ match at each line start: group rows start at column zero, and
                // their children are indented by two spaces.
                Assert.Matches(@"(?m)^Motors +Status=InSync ", output);
                Assert.Matches(@"(?m)^  Pump +Status=InSync Action=NoAction WorkspacePath=Motors/Pump\.xml WorkspaceFile=\S+Pump\.xml", output);
                // Inlet belongs to Valves, which was not exported, so every workspace cell of its
                // row is empty.
                Assert.Matches(@"(?m)^  Inlet +Status= Action= WorkspacePath= WorkspaceFile=", output);
            }
        }

        [Fact]
        public void ShowWorkspaceListsTheCurrentFolderWithSizeDateContentAndType()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("cd Motors");
                // Read after the export so that the expected size and modification time are those
                // of the written file, formatted the same way the view prints them.
                var file = new FileInfo(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml"));

                var output = host.Run("show workspace");

                Assert.Contains(string.Format("Pump.xml             size={0} modified={1} content=Pump type=File", file.Length, file.LastWriteTime), output);
                // The listing of a subfolder also contains an entry for its parent.
                Assert.Contains("type=ParentDirectory", output);
            }
        }

        [Fact]
        public void ConfigureSetsTheRootAndTheAddInThatTheWorkspaceViewShows()
        {
            using (var host = new TestHost(configure: false))
            {
                Assert.Contains("No workspace is configured.", host.Run("show workspace"));

                // The second argument selects the add-in; HostPath turns the folder into the
                // backslash form the host takes.
                host.Run("configure " + TestHost.HostPath(host.WorkspaceFolder) + " PlainFiles");

                Assert.Contains(FolderLine(host.WorkspaceFolder), host.Run("show workspace"));
                Assert.Equal("PlainFiles", host.Host.Workspace.ConfiguredVciAddIn?.Identifier);

                // An empty quoted root clears the configuration and still reports Success.
                Assert.Contains("result: Success", host.Run("configure \"\""));
                Assert.Contains("No workspace is configured.", host.Run("show workspace"));
            }
        }

        /// <summary>
        /// {0} is replaced by the workspace folder in host form, so only the first row is relative;
        /// each row pairs a bad root with a fragment of its rejection message.
        /// </summary>
        [Theory]
        [InlineData("relative\\path", "must be an absolute path")]
        [InlineData("{0}\\a/b", "characters that are not allowed")]
        [InlineData("{0}\\..\\Workspace", "must not contain")]
        [InlineData("{0}\\Missing", "does not exist")]
        public void ConfigureRejectsAnInvalidRoot(string root, string message)
        {
            using (var host = new TestHost(configure: false))
            {
                var output = host.Run("configure " + string.Format(root, TestHost.HostPath(host.WorkspaceFolder)));

                Assert.Matches("rejected: .*" + message, output);
                // A rejected root leaves the workspace unconfigured.
                Assert.Contains("No workspace is configured.", host.Run("show workspace"));
            }
        }

        [Fact]
        public void AnInvalidRootFromTheWorkspaceShowsAnInvalidPathRow()
        {
            using (var host = new TestHost(configure: false))
            {
                // Sets the root directly on the UI thread, bypassing the checks of configure, so
                // the view itself must report the bad path.
                host.Host.Ui.Run(() => host.Host.Workspace.RootPath = "relative\\ws");

                Assert.Contains("The path relative\\ws is not valid.", host.Run("show workspace"));
            }
        }

        [Fact]
        public void CdEntersASubFolderAndCdDotDotGoesBack()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");

                host.Run("cd Motors");
                var inside = host.Run("show workspace");
                host.Run("cd ..");
                var back = host.Run("show workspace");

                Assert.Contains(FolderLine(Path.Combine(host.WorkspaceFolder, "Motors")), inside);
                Assert.Contains("Pump.xml", inside);
                Assert.Contains(FolderLine(host.WorkspaceFolder), back);
            }
        }

        [Fact]
        public void RefreshOfAVanishedFolderGoesUpToTheNearestExistingParent()
        {
            // Not configured yet, so A/B can be created before the workspace is configured over
            // it.
            using (var host = new TestHost(configure: false))
            {
                Directory.CreateDirectory(Path.Combine(host.WorkspaceFolder, "A", "B"));
                host.Run("configure " + TestHost.HostPath(host.WorkspaceFolder));
                host.Run("cd A");
                host.Run("cd B");
                // Deleting A removes both the current folder B and its parent, so refresh must go
                // up two levels to reach the root.
                Directory.Delete(Path.Combine(host.WorkspaceFolder, "A"), true);

                host.Run("refresh");

                Assert.Contains(FolderLine(host.WorkspaceFolder), host.Run("show workspace"));
            }
        }

        [Fact]
        public void TheWatcherShowsACreatedFileAndDropsADeletedOneWithoutRefresh()
        {
            using (var host = new TestHost())
            {
                var file = Path.Combine(host.WorkspaceFolder, "New.xml");

                File.WriteAllText(file, "<Block Name=\"New\">x</Block>");
                // No refresh runs; Eventually retries up to 100 times, 100 ms apart, until the
                // watcher's update shows.
                Assert.True(TestHost.Eventually(() => host.Run("show workspace").Contains("New.xml")));

                File.Delete(file);
                Assert.True(TestHost.Eventually(() => !host.Run("show workspace").Contains("New.xml")));
            }
        }

        [Fact]
        public void QuitDisposesTheViewModelWithoutError()
        {
            // No using block, because quit must run before Dispose, which is checked on its own.
            var host = new TestHost();
            host.Run("export Motors");
            host.Run("cd Motors");

            Assert.Equal("", host.Run("quit"));
            // Record.Exception returns null when Dispose throws nothing, even after quit with a
            // subfolder open.
            Assert.Null(Record.Exception(() => host.Dispose()));
        }
    }
}
