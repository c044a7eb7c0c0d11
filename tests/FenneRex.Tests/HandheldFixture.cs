/*
 * Starts python3 on stubs/handheld.py, which it finds by searching upward from the test binaries'
 * directory. It takes the port name from the first line the script writes to standard output, and
 * kills the process on dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FenneRex.Tests
{
    // Starts the stand-in handheld (stubs/handheld.py) for the tests that use the port, and stops it after them.
    public class HandheldFixture : IDisposable
    {
        private Process mobjHandheld;

        public string PortName { get; private set; }

        public HandheldFixture()
        {
            string strDir = AppContext.BaseDirectory;
            string strScript;
            // Moves up one parent directory at a time until the script is found.
            while (!File.Exists(strScript = Path.Combine(strDir, "stubs", "handheld.py")))
            {
                strDir = Path.GetDirectoryName(strDir);
            }
            ProcessStartInfo objStart = new ProcessStartInfo("python3", strScript);
            objStart.RedirectStandardOutput = true;
            mobjHandheld = Process.Start(objStart);
            // Blocks until the script prints its first line, so no test can start before the port
            // name is known.
            PortName = mobjHandheld.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            mobjHandheld.Kill();
            mobjHandheld.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit shares one fixture instance across the classes in this collection and runs their tests
    /// one at a time, so only one test uses the port at any moment.
    /// </summary>
    [CollectionDefinition("Handheld")]
    public class HandheldCollection : ICollectionFixture<HandheldFixture>
    {
    }
}
