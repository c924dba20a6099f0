/*
 * The tests exercise go to, compile, compare and refresh status, by text commands or by executing
 * the plug-in's commands through the host's command processor on the UI thread. When executed
 * directly, a command gets the row objects followed by the view model and a DialogCallbacks. The
 * static Enabled helper asks the processor whether a command would be enabled, as a menu does, and
 * the compile test reuses it.
 */
using Example;
using System.IO;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.FrameApplication.Navigation.Base.CommandHandling;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.Workflow.BL;
using Xunit;

namespace Siemens.Automation.Vci.ViewModel.UI.Tests
{
    /// <summary>Go to, compile, compare and refresh sync status.</summary>
    public class NavigationTests
    {
        [Fact]
        public void GotoProjectTellsTheNavigatorToShowTheObject()
        {
            using (var host = new TestHost())
            {
                var output = host.Run("goto-project Motors/Pump");

                Assert.Contains("Navigated to Pump", output);
                // Assert.Same requires the navigator to have received the project's own object,
                // not a copy or a path.
                Assert.Same(host.Host.Project.Find("Motors/Pump"), NavigationHandler.LastTarget);
            }
        }

        [Fact]
        public void GotoFileMovesTheWorkspaceViewToTheFolderAndReturnsTheFile()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");

                host.Run("goto-file Motors/Pump");

                // The current folder is printed with forward slashes and a trailing one.
                Assert.Contains("folder: " + host.WorkspaceFolder + "/Motors/", host.Run("show workspace"));
                // The command's return value is the linked file itself, taken from the host's
                // LastResult.
                Assert.EndsWith(Path.Combine("Motors", "Pump.xml"), ((ISafeFileInfo)host.Host.LastResult.ReturnValue).FullName);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GotoFileIsDisabledWithoutAnExistingFile(bool linkedButDeleted)
        {
            using (var host = new TestHost())
            {
                if (linkedButDeleted)
                {
                    host.Run("export Motors/Pump");
                    // Exporting Motors/Pump on its own writes Pump.xml at the workspace root, so
                    // this deletes the linked file while the link remains.
                    File.Delete(Path.Combine(host.WorkspaceFolder, "Pump.xml"));
                }

                Assert.Contains("NOT_AVAILABLE", host.Run("goto-file Motors/Pump"));
            }
        }

        [Fact]
        public void CompileMakesTheInconsistentObjectsConsistent()
        {
            using (var host = new TestHost())
            {
                host.Run("edit Motors/Pump \"changed logic\"");

                var output = host.Run("compile Motors");

                Assert.Contains("Compiled Motors/Pump", output);
                // Only the inconsistent Pump is compiled, even though the whole Motors group was
                // selected.
                Assert.DoesNotContain("Conveyor", output);
                Assert.True(host.Host.Project.Find("Motors/Pump").IsConsistent);
            }
        }

        [Theory]
        [InlineData("", false)]
        [InlineData("edit Motors/Pump \"changed logic\"", true)]
        public void CompileIsEnabledOnlyWhenAnObjectIsInconsistent(string change, bool enabled)
        {
            using (var host = new TestHost())
            {
                host.Run(change);

                // With no edit, every object under Motors is consistent, so Compile is disabled.
                Assert.Equal(enabled, Enabled(host, "Compile", "Motors"));
            }
        }

        [Fact]
        public void CompareRunsTheSavedProgramOnTheExportAndTheLinkedFile()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("edit Motors/Pump \"changed logic\"");
                // cp as the compare program copies the object's export over its linked file.
                host.Run("compare-tool cp");

                // The compare succeeds and the edited text reaches the file, proving the saved
                // program was run with the export and the linked file.
                Assert.Contains("Success", host.Run("compare Motors/Pump"));
                Assert.Contains("changed logic", File.ReadAllText(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml")));
            }
        }

        [Fact]
        public void CompareIsDisabledWhenASelectedObjectIsNotLinked()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("compare-tool cp");

                // One unlinked object in the selection is enough to disable Compare for all of it.
                Assert.Contains("NOT_AVAILABLE", host.Run("compare Motors/Pump Valves/Inlet"));
            }
        }

        [Fact]
        public void RefreshStatusComputesTheStatusAgain()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors/Pump");
                string stale = null, after = null;
                CommandResult result = null;
                host.Host.Ui.Run(() =>
                {
                    // A shown column listens to the status, which then keeps its value until told to change.
                    var row = host.Host.ProjectRow("Motors/Pump");
                    host.Host.Cell(row, "Status");
                    // The file changes while the UI thread is busy, so its watcher can't report it in between.
                    File.AppendAllText(Path.Combine(host.WorkspaceFolder, "Pump.xml"), "changed outside");
                    stale = host.Host.Cell(row, "Status");
                    // The command that `refresh-status` sends, on the row in hand (looking a row up re-reads its status).
                    result = host.Host.Processor.Execute(new Command("Siemens.Automation.ViewModel.Vci.RefreshSyncStatus", row, host.Host.ViewModel, new DialogCallbacks()));
                    after = host.Host.Cell(row, "Status");
                });

                Assert.Equal(CommandReturnCodes.Success, result.ReturnCode);
                // The cell still shows the status from before the file change, which proves that
                // only the refresh brought the new one.
                Assert.Equal("InSync", stale);
                Assert.Equal("OutOfSync", after);
            }
        }

        [Fact]
        public void RefreshStatusIsDisabledForAnUnlinkedObject()
        {
            using (var host = new TestHost())
            {
                // Refresh status needs a linked file, and Inlet was never exported.
                Assert.Contains("NOT_AVAILABLE", host.Run("refresh-status Valves/Inlet"));
            }
        }

        /// <summary>Whether the plug-in's command is enabled for the rows, as a menu would ask before showing it.</summary>
        internal static bool Enabled(TestHost host, string command, params string[] objectPaths)
        {
            var enabled = false;
            host.Host.Ui.Run(() =>
            {
                // The rows come first, then the view model and a DialogCallbacks, the same order
                // the directly executed commands use. Project row paths are resolved on the UI
                // thread.
                var objects = objectPaths.Select(host.Host.ProjectRow).Cast<object>().Concat(new object[] { host.Host.ViewModel, new DialogCallbacks() }).ToArray();
                // The return value of UpdateUI is taken as the enabled state, and the
                // CommandUIUpdate is only a throwaway.
                enabled = host.Host.Processor.UpdateUI(new Command("Siemens.Automation.ViewModel.Vci." + command, objects), new CommandUIUpdate());
            });
            return enabled;
        }
    }
}
