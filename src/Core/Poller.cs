namespace ZendeRia.Core;

/// <summary>
/// Runs a check at once and then at a fixed interval on a pool thread until the token is
/// cancelled. A check that throws is logged and the next one still runs.
/// </summary>
internal static class Poller
{
    public static void Start(TimeSpan interval, Action check, string name, CancellationToken token)
    {
        _ = Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(interval);
            try
            {
                do
                {
                    try { check(); }
                    catch (Exception ex) { CrashLogger.Log(ex, $"[{name}] check failed"); }
                }
                while (await timer.WaitForNextTickAsync(token));
            }
            catch (OperationCanceledException) { }
        });
    }
}
