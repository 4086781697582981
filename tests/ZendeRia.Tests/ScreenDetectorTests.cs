/*
 * Checks that ScreenDetector watches the screen file and live_state.json in a temp folder and
 * raises ScreenDetected with the screen name and parsed data. It also checks that nothing is
 * raised after SetIpcActive(true). Detected events go into a channel so that tests can await them
 * or confirm that none came.
 */
using System.Threading.Channels;
using ZendeRia.Core;

namespace ZendeRia.Tests;

public class ScreenDetectorTests : IDisposable
{
    private readonly string _folder = TestEnvironment.NewFolder();
    private readonly ScreenDetector _detector;
    private readonly Channel<ScreenDetectedEventArgs> _detected = Channel.CreateUnbounded<ScreenDetectedEventArgs>();

    public ScreenDetectorTests()
    {
        _detector = new ScreenDetector(ScreenPath, StatePath);
        _detector.ScreenDetected += (_, e) => _detected.Writer.TryWrite(e);
    }

    private string ScreenPath => Path.Combine(_folder, "screen.txt");
    private string StatePath => Path.Combine(_folder, "live_state.json");

    public void Dispose()
    {
        _detector.Dispose();
        Directory.Delete(_folder, recursive: true);
    }

    private void WriteSnapshot(string screen, string stateJson)
    {
        // The state first: the detector skips a snapshot until its screen file has a name.
        File.WriteAllText(StatePath, stateJson);
        // Written last, after the state file, so the detector sees a named screen only once the
        // state is in place.
        File.WriteAllText(ScreenPath, screen);
    }

    [Fact]
    public async Task Writing_the_screen_file_raises_ScreenDetected_with_screen_and_data()
    {
        _detector.Start();
        WriteSnapshot("ScanRunning", """{"progress":12,"selected_drive":"E:"}""");

        var detected = await _detected.Reader.ReadAsync().AsTask().Within();

        Assert.Equal("ScanRunning", detected.Screen);
        Assert.Equal(12, detected.Data!["progress"].GetInt32());
        Assert.Equal("E:", detected.Data["selected_drive"].GetString());
    }

    [Fact]
    public async Task Nothing_is_raised_once_IPC_is_active()
    {
        // Set before Start, so the detector is silent from the first snapshot onward.
        _detector.SetIpcActive(true);
        _detector.Start();
        WriteSnapshot("FileExplorer", """{"files_found":3}""");

        // Gives the detector time to react before checking that no event was queued.
        await Task.Delay(2500);

        Assert.False(_detected.Reader.TryRead(out _));
    }
}
