/*
 * The tests cover the project view's Linked, Unlinked and All filters and how they treat an object
 * that stops matching after a change. Such an object stays listed ("retained") until
 * refresh-project, which is reported as NOT_AVAILABLE while nothing is retained. They also cover
 * the workspace view's own filter, and read the filter combobox's validation state through its
 * adapter.
 */
using System.IO;
using Siemens.Automation.Basics.DataBinding;
using Xunit;

namespace Siemens.Automation.Vci.ViewModel.UI.Tests
{
    /// <summary>Filters of the project view, retention and refresh, the workspace view's filter.</summary>
    public class FilterTests
    {
        [Theory]
        [InlineData("Linked", "Pump", "Conveyor")]
        [InlineData("Unlinked", "Conveyor", "Pump")]
        [InlineData("All", "Conveyor", "Inlet")]
        public void FilterShowsOnlyMatchingObjects(string mode, string shown, string hidden)
        {
            using (var host = new TestHost())
            {
                // Only Pump is exported, so Pump is linked while Conveyor and Inlet are not.
                host.Run("export Motors/Pump");

                host.Run("filter " + mode);

                var project = host.Run("show project");
                Assert.Contains(shown, project);
                // Inlet is unlinked as well, so the hidden name must appear only under All.
                Assert.Equal(mode == "All", project.Contains(hidden));
            }
        }

        [Theory]
        [InlineData("", "Unlinked", "export Motors/Pump")]
        [InlineData("export Motors/Pump", "Linked", "unlink Motors/Pump")]
        [InlineData("export Motors/Pump|unlink Motors/Pump", "Unlinked", "import Pump.xml -> Motors")]
        public void ChangedObjectStaysVisibleUntilRefreshProject(string setup, string mode, string change)
        {
            using (var host = new TestHost())
            {
                // Setup lines run in order. An empty setup still yields one empty line, because
                // splitting "" gives a single element.
                foreach (var line in setup.Split('|'))
                {
                    host.Run(line);
                }
                host.Run("filter " + mode);

                // In each case the change makes Pump stop matching the chosen filter. The third
                // case re-links the Pump.xml that the first export left at the workspace root.
                host.Run(change);

                Assert.Contains("Pump", host.Run("show project"));
                Assert.Contains("Success", host.Run("refresh-project"));
                Assert.DoesNotContain("Pump", host.Run("show project"));
            }
        }

        [Theory]
        [InlineData("Unlinked", ErrorState.Information)]
        [InlineData("All", ErrorState.NoError)]
        public void FilterBoxReportsInformationAndRefreshIsEnabledOnlyWhileRetained(string mode, ErrorState whileRetained)
        {
            using (var host = new TestHost())
            {
                host.Run("filter " + mode);
                // Nothing has changed yet, so there is nothing to refresh.
                Assert.Contains("NOT_AVAILABLE", host.Run("refresh-project"));

                host.Run("export Motors/Pump");
                // Under All the exported object still matches, so the box shows no error. Under
                // Unlinked it is retained, and the box shows Information.
                Assert.Equal(whileRetained, FilterBoxState(host));

                Assert.Contains("Success", host.Run("refresh-project"));
                Assert.Equal(ErrorState.NoError, FilterBoxState(host));
                Assert.Contains("NOT_AVAILABLE", host.Run("refresh-project"));
            }
        }

        [Fact]
        public void PickingAFilterEndsRetention()
        {
            using (var host = new TestHost())
            {
                host.Run("filter Unlinked");
                host.Run("export Motors/Pump");

                // Choosing the filter again, even the same one, drops the retained object and
                // leaves nothing for refresh-project.
                host.Run("filter Unlinked");

                Assert.DoesNotContain("Pump", host.Run("show project"));
                Assert.Contains("NOT_AVAILABLE", host.Run("refresh-project"));
            }
        }

        [Theory]
        [InlineData("Linked", "Conveyor.xml", "Pump.xml")]
        [InlineData("Unlinked", "Pump.xml", "Conveyor.xml")]
        public void WorkspaceFilterShowsLinkedOrUnlinkedFilesAndStaysWhenNavigating(string mode, string shown, string hidden)
        {
            using (var host = new TestHost())
            {
                host.Run("export Motors");
                // Conveyor.xml stays linked and Pump.xml becomes an unlinked file.
                host.Run("unlink Motors/Pump");
                // A file that names no object is neither linked nor unlinked.
                File.WriteAllText(Path.Combine(host.WorkspaceFolder, "Motors", "Notes.xml"), "no block");

                // The filter is set before navigating, so the check also proves it survives the
                // cd.
                host.Run("filter-workspace " + mode);
                host.Run("cd Motors");

                var folder = host.Run("show workspace");
                Assert.Contains(shown, folder);
                Assert.DoesNotContain(hidden, folder);
                Assert.DoesNotContain("Notes.xml", folder);
            }
        }

        private static ErrorState FilterBoxState(TestHost host)
        {
            var error = new ErrorInfo();
            host.Host.Ui.Run(() =>
            {
                // The combobox's error state is obtained by validating its current value through
                // the adapter's IPropertyValidateValue service, which writes into the ErrorInfo.
                var adapter = ((IVciViewModelInternal)host.Host.ViewModel).FilterComboboxAdapter;
                ((IPropertyValidateValue)adapter.GetService(typeof(IPropertyValidateValue))).ValidateValue(adapter.PropertyValue, null, null, error);
            });
            return error.ErrorState;
        }
    }
}
