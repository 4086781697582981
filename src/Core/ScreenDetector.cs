using System.Text.Json;

namespace ZendeRia.Core;

public sealed class ScreenDetectedEventArgs : EventArgs
{
    public ScreenDetectedEventArgs(string screen, Dictionary<string, JsonElement>? data)
    {
        Screen = screen;
        Data = data;
    }

    public string Screen { get; }
    public Dictionary<string, JsonElement>? Data { get; }
}

/// <summary>
/// Fallback screen detection for when no IPC arrives: reads the runtime snapshot once a second
/// (the files <see cref="LiveRuntimeContextStore"/> reads) and raises ScreenDetected when the
/// screen or its data has changed. Once IPC is active nothing more is raised.
/// </summary>
public sealed class ScreenDetector : IDisposable
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(1);

    private readonly LiveRuntimeContextStore _runtime;
    private readonly CancellationTokenSource _cts = new();
    private volatile bool _ipcActive;
    private string? _lastSeen;

    public ScreenDetector(string? screenPath = null, string? statePath = null)
    {
        _runtime = new LiveRuntimeContextStore(screenPath, statePath);
    }

    public event EventHandler<ScreenDetectedEventArgs>? ScreenDetected;

    public void Start() => Poller.Start(Interval, Check, "ScreenDetector", _cts.Token);

    public void SetIpcActive(bool active) => _ipcActive = active;

    private void Check()
    {
        if (_ipcActive) return;
        if (_runtime.TryReadSnapshot() is not { } snapshot || string.IsNullOrWhiteSpace(snapshot.Screen))
            return;

        var seen = snapshot.Screen + "\n" + (snapshot.Data is null ? "" : JsonSerializer.Serialize(snapshot.Data));
        if (seen == _lastSeen) return;
        _lastSeen = seen;
        ScreenDetected?.Invoke(this, new ScreenDetectedEventArgs(snapshot.Screen, snapshot.Data));
    }

    public void Dispose() => _cts.Cancel();
}
