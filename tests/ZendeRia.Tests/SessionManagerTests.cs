/*
 * Checks SessionManager: GetOrCreate raises SessionStarted once for each new id and returns the
 * same session for a repeated id. Get finds a session by id, and MostRecent picks the session
 * whose screen was updated last. EvictStaleSessions removes sessions whose last update is more
 * than an hour old.
 */
using System.Reflection;
using ZendeRia.Core;

namespace ZendeRia.Tests;

public class SessionManagerTests
{
    [Fact]
    public void GetOrCreate_raises_SessionStarted_once_per_new_id_and_Get_and_MostRecent_find_sessions()
    {
        var sessions = new SessionManager();
        var started = new List<string>();
        sessions.SessionStarted += (_, s) => started.Add(s.SessionId);

        Assert.Null(sessions.MostRecent());
        var first = sessions.GetOrCreate("session-1", "Zentemex Recover", "5.1");
        var again = sessions.GetOrCreate("session-1", "Zentemex Recover");
        // The short sleeps make the update times of the sessions differ, so MostRecent has a clear
        // latest one.
        Thread.Sleep(20);
        var second = sessions.GetOrCreate("session-2", "Zentemex Recover");

        Assert.Same(first, again);
        Assert.Equal(new[] { "session-1", "session-2" }, started);
        // The version is given only on the first call and is kept by the later call without one.
        Assert.Equal("5.1", first.ScreenContext.AppVersion);
        Assert.Same(second, sessions.Get("session-2"));
        Assert.Null(sessions.Get("unknown"));
        Assert.Same(second, sessions.MostRecent());

        Thread.Sleep(20);
        // Updating the screen refreshes first's time, so it becomes the most recent again.
        first.ScreenContext.UpdateScreen("DriveSelection");
        Assert.Same(first, sessions.MostRecent());
    }

    [Fact]
    public void EvictStaleSessions_drops_a_session_not_updated_for_an_hour_and_keeps_a_fresh_one()
    {
        var sessions = new SessionManager();
        var old = sessions.GetOrCreate("old", "Zentemex Recover");
        sessions.GetOrCreate("fresh", "Zentemex Recover");
        // Sets the private update time 61 minutes back, past the one-hour limit, without waiting.
        typeof(ZendeRia.Models.ScreenContext)
            .GetField("_lastUpdated", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(old.ScreenContext, DateTime.Now.AddMinutes(-61));

        sessions.EvictStaleSessions();

        Assert.Null(sessions.Get("old"));
        Assert.NotNull(sessions.Get("fresh"));
    }
}
