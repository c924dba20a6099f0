// The example's start: plays the host program with the plug-in loaded and reads typed commands.
using System;
using System.IO;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// The folder argument is optional.
        /// </summary>
        public static int Main(string[] args)
        {
            // By default the project is read from sample/Project under the program's base
            // directory.
            var folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample", "Project");
            using (var host = new Host(folder, Console.Out))
            {
                Console.WriteLine("Project " + folder + " loaded. Type a command (show project, show workspace, configure <root>, ..., quit).");
                string line;
                // Reading stops at the end of input (null) or when Execute returns false for
                // "quit".
                while ((line = Console.ReadLine()) != null)
                {
                    // Each input line is echoed so the output reads as a transcript.
                    Console.WriteLine("> " + line);
                    if (!host.Execute(line))
                    {
                        break;
                    }
                }
            }
            return 0;
        }
    }
}
