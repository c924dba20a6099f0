/*
 * Exercises the workspace explorer command, the context-menu items supplied by the configured
 * add-in, and the compare-tool setting. Some checks go through typed commands; others resolve
 * plug-in services from the host's DlcResolver and call them on the UI thread. Service names are
 * built from the PlugIn prefix.
 */
using System.IO;
using System.Windows.Forms;
using Siemens.Automation.CommonServices;
using Siemens.Automation.FrameApplication.SettingsEditor;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.Vci.Workflow.BL;
using Xunit;

namespace Siemens.Automation.Vci.ViewModel.UI.Tests
{
    /// <summary>File explorer, context-menu extension and the compare-tool setting.</summary>
    public class ToolTests
    {
        /// <summary>
        /// Joined with a type name to form a resolver key, e.g. PlugIn +
        /// "CommandHandler.CommandHandler".
        /// </summary>
        private const string PlugIn = "Siemens.Automation.Vci.ViewModel.UI.";

        [Fact]
        public void ExplorerIsDisabledAndFailsWithoutAWorkspaceFolder()
        {
            using (var host = new TestHost(configure: false))
            {
                Assert.Contains("NOT_AVAILABLE", host.Run("explorer"));

                // Calls the command logic directly, past the availability check of the typed
                // command, to show that the logic itself fails without a workspace folder.
                CommandResult result = null;
                host.Host.Ui.Run(() =>
                {
                    var handler = host.Host.Context.DlcResolver.Get<ICommandHandler>(PlugIn + "CommandHandler.CommandHandler");
                    var command = new Command("Siemens.Automation.ViewModel.Vci.LaunchWorkspaceFileExplorer", host.Host.ViewModel, new DialogCallbacks());
                    result = handler.CreateLogic(command).Execute();
                });
                Assert.Equal(CommandReturnCodes.Error, result.ReturnCode);
            }
        }

        [Fact]
        public void ExplorerOpensTheWorkspaceFolderWithOrWithoutSelectedItems()
        {
            using (var host = new TestHost(configure: false))
            {
                File.WriteAllText(Path.Combine(host.WorkspaceFolder, "a.txt"), "a");
                Directory.CreateDirectory(Path.Combine(host.WorkspaceFolder, "d"));
                // Configured after the file and folder are created, so both can be passed as
                // selected items.
                host.Run("configure " + TestHost.HostPath(host.WorkspaceFolder));

                Assert.Contains("result: Success", host.Run("explorer"));
                Assert.Contains("result: Success", host.Run("explorer a.txt d"));
            }
        }

        [Fact]
        public void MenuDrawsTheItemsOfTheConfiguredAddIn()
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                // Reconfigures the same root with the PlainFiles add-in, whose two items the menu
                // must draw.
                host.Run("configure " + TestHost.HostPath(host.WorkspaceFolder) + " PlainFiles");

                var menu = host.Run("menu Motors");

                Assert.Equal("PlainFiles", host.Host.Workspace.ConfiguredVciAddIn.Identifier);
                // Carriage returns are stripped so the expected line ends match on every platform.
                Assert.Equal("menu item: Show file history\nmenu item: Check file\n", menu.Replace("\r", ""));
            }
        }

        /// <summary>
        /// With PlainFiles configured but add-ins not loaded, a disabled loading item is drawn;
        /// with no add-in named, nothing is drawn even once loading is done.
        /// </summary>
        [Theory]
        [InlineData(" PlainFiles", false, "menu item: Loading add-ins... (disabled)\n")]
        [InlineData("", true, "")]
        public void MenuShowsLoadingWhileAddInsLoadAndNothingForOtherAddIns(string addIn, bool loaded, string expected)
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                host.Run("configure " + TestHost.HostPath(host.WorkspaceFolder) + addIn);
                // Set after configure, so the menu sees the loading state that the row asks for.
                host.Host.AddIns.Loaded = loaded;

                Assert.Equal(expected, host.Run("menu Motors").Replace("\r", ""));
            }
        }

        [Fact]
        public void CompareToolBrowseButtonSavesTheChosenProgram()
        {
            using (var host = new TestHost())
            {
                var output = host.Run("compare-tool /usr/bin/diff");

                Assert.Equal("/usr/bin/diff", host.Host.Settings.GetValue("Vci/Compare/Command"));
                Assert.Contains("compare tool: /usr/bin/diff", output);
            }
        }

        /// <summary>
        /// In the first row the dialog would answer but the button has another name; in the second
        /// the right button is clicked but a null answer stands for a cancelled dialog. The earlier
        /// value cmp must survive both.
        /// </summary>
        [Theory]
        [InlineData("OtherButton", "/usr/bin/diff")]
        [InlineData("CompareToolBrowseButton", null)]
        public void CompareToolSettingStaysForOtherControlsAndACancelledDialog(string controlName, string dialogAnswer)
        {
            using (var host = new TestHost())
            {
                host.Run("compare-tool cmp");

                host.Host.Ui.Run(() =>
                {
                    var provider = host.Host.Context.DlcResolver.Get<IPropertyViewControlInfoProvider>(PlugIn + "Providers.CompareToolBrowser");
                    // Set before the click so the dialog the click opens returns this answer.
                    PlatformOpenFileDialog.NextAnswer = dialogAnswer;
                    using (var button = new Button { Name = controlName })
                    {
                        // Hands the new button to the provider, as after control creation, so that
                        // it can react to the button's click; PerformClick then raises that click.
                        provider.CheckInstanceAfterCreation(button);
                        button.PerformClick();
                    }
                });

                Assert.Equal("cmp", host.Host.Settings.GetValue("Vci/Compare/Command"));
            }
        }
    }
}
