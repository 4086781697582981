using System.Diagnostics;

namespace ZendeRia.Core;

public sealed class ZentemexProcessEventArgs : EventArgs
{
    public ZentemexProcessEventArgs(string processName) => ProcessName = processName;

    public string ProcessName { get; }
}

/// <summary>
/// Looks every 2 s for the Zentemex Recover processes and raises ProcessStarted for each one that
/// appears (including those already running at the first look) and ProcessStopped for each one
/// that is gone.
/// </summary>
public sealed class ProcessWatcher : IDisposable
{
    private static readonly string[] ProcessNames = { "rs-recover", "GarriVia", "GarriViaPro" };
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(2);

    private readonly CancellationTokenSource _cts = new();
    private readonly Dictionary<int, string> _running = new();

    public event EventHandler<ZentemexProcessEventArgs>? ProcessStarted;
    public event EventHandler<ZentemexProcessEventArgs>? ProcessStopped;

    public void Start() => Poller.Start(Interval, Check, "ProcessWatcher", _cts.Token);

    private void Check()
    {
        var seen = new Dictionary<int, string>();
        foreach (var name in ProcessNames)
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                seen[process.Id] = name;
                process.Dispose();
            }
        }

        foreach (var (pid, name) in seen)
        {
            if (_running.TryAdd(pid, name))
                ProcessStarted?.Invoke(this, new ZentemexProcessEventArgs(name));
        }
        foreach (var (pid, name) in _running.Where(p => !seen.ContainsKey(p.Key)).ToList())
        {
            _running.Remove(pid);
            ProcessStopped?.Invoke(this, new ZentemexProcessEventArgs(name));
        }
    }

    public void Dispose() => _cts.Cancel();
}
