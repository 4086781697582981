namespace ZendeRia.Core;

/// <summary>
/// Holds the sessions by id. Called from the IPC, watcher and UI threads, so every access is
/// locked; SessionStarted is raised outside the lock.
/// </summary>
public sealed class SessionManager
{
    private static readonly TimeSpan StaleAfter = TimeSpan.FromHours(1);
    private readonly Dictionary<string, AppSession> _sessions = new();

    /// <summary>Raised once for each session that GetOrCreate creates.</summary>
    public event EventHandler<AppSession>? SessionStarted;

    public AppSession GetOrCreate(string sessionId, string app, string version = "")
    {
        AppSession? session;
        lock (_sessions)
        {
            if (_sessions.TryGetValue(sessionId, out session))
                return session;
            session = new AppSession(sessionId, app, version);
            _sessions[sessionId] = session;
        }
        SessionStarted?.Invoke(this, session);
        return session;
    }

    public AppSession? Get(string sessionId)
    {
        lock (_sessions)
            return _sessions.GetValueOrDefault(sessionId);
    }

    /// <summary>The session whose screen context was updated last, or null when there is none.</summary>
    public AppSession? MostRecent()
    {
        lock (_sessions)
            return _sessions.Values.MaxBy(s => s.ScreenContext.LastUpdated);
    }

    /// <summary>Drops the sessions whose screen context was not updated for an hour.</summary>
    public void EvictStaleSessions()
    {
        var cutoff = DateTime.Now - StaleAfter;
        lock (_sessions)
        {
            foreach (var stale in _sessions.Values.Where(s => s.ScreenContext.LastUpdated < cutoff).ToList())
                _sessions.Remove(stale.SessionId);
        }
    }
}
