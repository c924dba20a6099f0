using System;
using System.IO;
using System.Threading;
using Example;
using Xunit;

// Every test starts its own host, and the stand-in's working context is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Siemens.Automation.Vci.ViewModel.UI.Tests
{
    /// <summary>
    /// Starts the example host, as a user would, on a fresh project folder (groups Motors with
    /// Conveyor and Pump, Valves with Inlet) and, unless told otherwise, a configured empty
    /// workspace folder.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "vci-test-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter m_Output = new StringWriter();

        internal TestHost(bool configure = true)
        {
            ProjectFolder = Path.Combine(m_Root, "Project");
            WorkspaceFolder = Path.Combine(m_Root, "Workspace");
            Directory.CreateDirectory(Path.Combine(ProjectFolder, "Motors"));
            Directory.CreateDirectory(Path.Combine(ProjectFolder, "Valves"));
            Directory.CreateDirectory(WorkspaceFolder);
            File.WriteAllText(Path.Combine(ProjectFolder, "Motors", "Conveyor.txt"), "conveyor logic");
            File.WriteAllText(Path.Combine(ProjectFolder, "Motors", "Pump.txt"), "pump logic");
            File.WriteAllText(Path.Combine(ProjectFolder, "Valves", "Inlet.txt"), "inlet logic");
            Host = new Host(ProjectFolder, TextWriter.Synchronized(m_Output));
            if (configure)
            {
                Run("configure " + HostPath(WorkspaceFolder));
            }
        }

        internal Host Host { get; }

        internal string ProjectFolder { get; }

        internal string WorkspaceFolder { get; }

        /// <summary>Runs a typed command and returns what it printed.</summary>
        internal string Run(string line)
        {
            var before = m_Output.ToString().Length;
            Host.Execute(line);
            return m_Output.ToString().Substring(before);
        }

        /// <summary>A cell of a project row, read on the UI thread.</summary>
        internal string Cell(string objectPath, string property)
        {
            string value = null;
            Host.Ui.Run(() => value = Host.Cell(Host.ProjectRow(objectPath), property));
            return value;
        }

        /// <summary>The host program takes Windows-style paths (Mono maps them with MONO_IOMAP=all).</summary>
        internal static string HostPath(string path)
        {
            return path.Replace('/', '\\');
        }

        /// <summary>Waits for something that the directory watcher reports asynchronously.</summary>
        internal static bool Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        public void Dispose()
        {
            Host.Dispose();
            try
            {
                Directory.Delete(m_Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
