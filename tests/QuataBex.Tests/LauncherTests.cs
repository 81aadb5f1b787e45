/*
 * These tests run the built launcher as a child process with WMI_PRINTERS_DIR set to a fresh
 * temporary folder, write printer files into that folder, and check the lines the launcher prints.
 * Output lines are gathered on a background callback under a lock, and WaitFor polls them. Dispose
 * kills the process tree and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace QuataBex.Tests
{
    /// <summary>
    /// Runs the built launcher as a user does, over a fresh folder of printers, and reads its output.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        private const string STARTED = "label program stand-in started";
        private const string SUPPORTED = "DriverName=DYMO LabelWriter 450\n";

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own empty
        /// folder.
        /// </summary>
        private readonly string _printers = Directory.CreateTempSubdirectory().FullName;
        private readonly List<string> _output = new List<string>();
        private Process _launcher;

        [Fact]
        public void AddedPrinterWithSupportedDriverStartsTheLabelProgram()
        {
            StartLauncher();

            WritePrinter("text", "DriverName=Generic / Text Only\n");
            WaitFor("Driver name is: Generic / Text Only");
            // This file has no DriverName line; the test waits for the exception line and then
            // expects a later supported printer to still be handled.
            WritePrinter("nameless", "WorkOffline=FALSE\n");
            WaitFor("Exception handling event");
            WritePrinter("label", SUPPORTED);
            WaitFor(STARTED);

            // The pause leaves time for a second start to show up, which would make the count 2.
            Thread.Sleep(3000);
            Assert.Equal(1, Count(STARTED));
            Assert.False(_launcher.HasExited);
        }

        [Fact]
        public void PrinterComingOnlineStartsTheLabelProgram()
        {
            WritePrinter("online", SUPPORTED + "WorkOffline=FALSE\n");
            WritePrinter("offline", SUPPORTED + "WorkOffline=TRUE\n");
            StartLauncher();

            // "online" only gains a Location and stays online, while "offline" turns from TRUE to
            // FALSE, so exactly one event is expected.
            WritePrinter("online", SUPPORTED + "WorkOffline=FALSE\nLocation=Desk\n");
            WritePrinter("offline", SUPPORTED + "WorkOffline=FALSE\n");
            WaitFor(STARTED);

            Thread.Sleep(2000);
            Assert.Equal(1, Count("Event arrived"));
            Assert.Equal(1, Count(STARTED));
        }

        private void StartLauncher()
        {
            // Swaps the path segment, so ".../tests/QuataBex.Tests/bin/..." becomes
            // ".../src/QuataBex/bin/...".
            string folder = AppContext.BaseDirectory.Replace(Path.Combine("tests", "QuataBex.Tests"), Path.Combine("src", "QuataBex"));
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(folder, "QuataBex.dll") + "\"") { RedirectStandardOutput = true };
            info.Environment["WMI_PRINTERS_DIR"] = _printers;
            _launcher = Process.Start(info);
            // The handler runs off the test thread, and a null Data marks the end of the stream,
            // which Count skips.
            _launcher.OutputDataReceived += (sender, e) => { lock (_output) _output.Add(e.Data); };
            _launcher.BeginOutputReadLine();
            WaitFor("Launcher started");
            // The watchers take the folder as it is right after that line.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Written whole, so that a poll never reads half a file.
        /// </summary>
        private void WritePrinter(string name, string text)
        {
            string temp = Path.GetTempFileName();
            File.WriteAllText(temp, text);
            // Overwrite is true so that an existing printer file can be replaced.
            File.Move(temp, Path.Combine(_printers, name), true);
        }

        private void WaitFor(string text)
        {
            // This polls for at most 300 × 100 ms, which is 30 seconds.
            for (int i = 0; i < 300 && Count(text) == 0; i++)
                Thread.Sleep(100);
            Assert.True(Count(text) > 0, "no line with: " + text + "\n" + string.Join("\n", _output));
        }

        private int Count(string text)
        {
            lock (_output)
                return _output.Count(line => line != null && line.Contains(text));
        }

        public void Dispose()
        {
            // Kill(true) also ends child processes, such as a started label program; _launcher is
            // null if the test never started it.
            _launcher?.Kill(true);
            Directory.Delete(_printers, true);
        }
    }
}
