using System.Diagnostics;

namespace BelviLix.Plugins.ConnectionModule
{
    /// <summary>
    /// How a dimensioning program is started: for a new project or with the units to update.
    /// </summary>
    public enum ConnectionMode
    {
        NEW_PROJECT,
        OPEN_AHUS
    }

    /// <summary>
    /// Runs a win32 program and waits for it to end.
    /// </summary>
    public class Win32Application
    {
        private readonly string exeName;

        public Win32Application(string exeName)
        {
            this.exeName = exeName;
        }

        /// <summary>
        /// Runs the program with the given string as its one argument (quoted: it may hold spaces).
        /// </summary>
        /// <returns>The program's exit code.</returns>
        public int Run(string arguments)
        {
            // UseShellExecute is false, so exeName must name an executable. The whole string is
            // quoted as one argument, and the call blocks the caller until the program exits.
            using (Process process = Process.Start(new ProcessStartInfo(exeName, "\"" + arguments + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
