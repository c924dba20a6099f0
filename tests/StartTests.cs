using System.IO;
using Xunit;

namespace Siemens.Automation.Vci.ViewModel.UI.Tests
{
    public class StartTests
    {
        [Fact]
        public void ExportWritesOneFilePerBlockAndLinksTheRows()
        {
            using (var host = new TestHost())
            {
                var output = host.Run("export Motors");

                Assert.True(File.Exists(Path.Combine(host.WorkspaceFolder, "Motors", "Pump.xml")));
                Assert.Equal("Motors/Pump.xml", host.Cell("Motors/Pump", "WorkspacePath"));
                Assert.Equal("InSync", host.Cell("Motors/Pump", "Status"));
                Assert.Contains("ExportCompletedSuccessfully", output);
            }
        }
    }
}
