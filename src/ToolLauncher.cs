using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Sage.XA
{
    /// <summary>
    /// Runs one of the tools that ship in the program's own folder, waits for it and keeps its
    /// exit code and what it wrote.
    /// </summary>
    class ToolLauncher
    {
        private string tool;
        private string arguments;

        private int exitCode;
        public int ExitCode
        {
            get { return exitCode; }
        }

        private string output = "";
        /// <summary>
        /// What the tool wrote to standard output, then to standard error.
        /// </summary>
        public string Output
        {
            get { return output; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tool">File name of the tool, found beside this program</param>
        /// <param name="arguments">Command line passed to the tool as is</param>
        public ToolLauncher(string tool, string arguments)
        {
            this.tool = tool;
            this.arguments = arguments;
        }

        public void Run()
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Application.StartupPath, tool), arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                // Standard error is read alongside, so a tool that fills either pipe cannot block.
                Task<string> error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
        }
    }
}
