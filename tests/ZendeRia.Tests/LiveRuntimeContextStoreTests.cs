/*
 * Checks how LiveRuntimeContextStore.TrySynchronize merges the screen file and the live_state.json
 * file from a temp folder into a session's ScreenContext. A fresh snapshot overwrites matching
 * keys and keeps the others. A snapshot of the same running scan with lower progress is rejected.
 * DriveSelection and RecoveryComplete reset the scan and save flags whatever the file says.
 */
using System.Text.Json;
using ZendeRia.Core;

namespace ZendeRia.Tests;

public class LiveRuntimeContextStoreTests : IDisposable
{
    private readonly string _folder = TestEnvironment.NewFolder();
    private readonly LiveRuntimeContextStore _store;
    private readonly AppSession _session = new("session-1", "Zentemex Recover");

    public LiveRuntimeContextStoreTests()
    {
        // The store is given the two file paths; the files are written later by each test.
        _store = new LiveRuntimeContextStore(ScreenPath, StatePath);
    }

    private string ScreenPath => Path.Combine(_folder, "screen.txt");
    private string StatePath => Path.Combine(_folder, "live_state.json");

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private void WriteSnapshot(string screen, string stateJson)
    {
        File.WriteAllText(ScreenPath, screen);
        File.WriteAllText(StatePath, stateJson);
    }

    private static Dictionary<string, JsonElement> Data(string json) =>
        JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json)!;

    /// <summary>
    /// Values are compared as text, so booleans read "True" or "False" and numbers read as their
    /// digits.
    /// </summary>
    private string Value(string key) => _session.ScreenContext.ScreenData[key].ToString();

    [Fact]
    public void A_fresh_snapshot_is_merged_into_the_session()
    {
        _session.ScreenContext.UpdateScreen("ScanRunning", Data("""{"progress":10,"scan_running":true,"project":"kept"}"""));
        WriteSnapshot("ScanRunning", """{"progress":40,"files_found":120,"scan_running":true,"selected_drive":"D:"}""");

        // Returns true when the snapshot was applied.
        Assert.True(_store.TrySynchronize(_session));

        Assert.Equal("ScanRunning", _session.ScreenContext.CurrentScreen);
        Assert.Equal("40", Value("progress"));
        Assert.Equal("120", Value("files_found"));
        Assert.Equal("D:", Value("selected_drive"));
        // "project" is missing from the file, so the merge keeps the value already in the session.
        Assert.Equal("kept", Value("project"));
    }

    [Fact]
    public void A_stale_snapshot_of_the_same_running_scan_is_ignored()
    {
        _session.ScreenContext.UpdateScreen("ScanRunning", Data("""{"progress":60,"scan_running":true}"""));
        // The screen name differs, but scan_running with progress 40 below the session's 60 marks
        // this snapshot as older.
        WriteSnapshot("FileExplorer", """{"progress":40,"scan_running":true}""");

        Assert.False(_store.TrySynchronize(_session));

        Assert.Equal("ScanRunning", _session.ScreenContext.CurrentScreen);
        Assert.Equal("60", Value("progress"));
    }

    [Fact]
    public void Flags_are_normalised_on_DriveSelection_and_on_RecoveryComplete()
    {
        // The file claims a running scan at 55%, but DriveSelection must come out idle with the
        // counters at 0.
        WriteSnapshot("DriveSelection", """{"progress":55,"files_found":900,"scan_running":true,"scan_status":"running"}""");
        Assert.True(_store.TrySynchronize(_session));
        Assert.Equal("False", Value("scan_running"));
        Assert.Equal("0", Value("progress"));
        Assert.Equal("0", Value("files_found"));
        Assert.Equal("idle", Value("scan_status"));

        WriteSnapshot("RecoveryComplete", """{"scan_running":true,"save_running":true,"save_progress":100}""");
        Assert.True(_store.TrySynchronize(_session));
        Assert.Equal("RecoveryComplete", _session.ScreenContext.CurrentScreen);
        Assert.Equal("False", Value("scan_running"));
        Assert.Equal("False", Value("save_running"));
        // save_completed is set to True even though the snapshot has no such key.
        Assert.Equal("True", Value("save_completed"));
    }
}
