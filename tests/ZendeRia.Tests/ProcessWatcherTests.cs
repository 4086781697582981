/*
 * Starts a real process named GarriVia and checks that ProcessWatcher raises ProcessStarted for it
 * and then ProcessStopped after it is killed. The events are collected in a channel in the order
 * they are raised.
 */
using System.Diagnostics;
using System.Threading.Channels;
using ZendeRia.Core;

namespace ZendeRia.Tests;

public class ProcessWatcherTests
{
    [Fact]
    public async Task A_process_named_GarriVia_raises_ProcessStarted_and_then_ProcessStopped()
    {
        var folder = TestEnvironment.NewFolder();
        var program = Path.Combine(folder, "GarriVia");
        // Copying /bin/sleep under the watched name gives a process named GarriVia, so the test
        // needs a Unix system.
        File.Copy("/bin/sleep", program);
        var events = Channel.CreateUnbounded<string>();
        using var watcher = new ProcessWatcher();
        watcher.ProcessStarted += (_, e) => events.Writer.TryWrite("started " + e.ProcessName);
        watcher.ProcessStopped += (_, e) => events.Writer.TryWrite("stopped " + e.ProcessName);

        // The process runs before Start, so the watcher must report a process that is already
        // running.
        using var process = Process.Start(program, "60");
        try
        {
            watcher.Start();
            Assert.Equal("started GarriVia", await events.Reader.ReadAsync().AsTask().Within());
        }
        finally
        {
            // Killed in finally so that a failed assertion does not leave the 60-second sleep
            // running; the kill is also what should raise ProcessStopped.
            process.Kill();
            process.WaitForExit();
        }
        Assert.Equal("stopped GarriVia", await events.Reader.ReadAsync().AsTask().Within());
        Directory.Delete(folder, recursive: true);
    }
}
