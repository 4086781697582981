using System.Text.Json;

namespace ZendeRia.Models;

/// <summary>
/// Context data that gets injected into the LLM system prompt.
/// Tells the AI what app the user is in, what screen they're on, and what data is visible.
/// Thread-safe: all operations are synchronized via lock.
/// </summary>
public class ScreenContext
{
    /// <summary>
    /// One lock guards every field, so a reader never sees a screen from one update paired with
    /// data from another.
    /// </summary>
    private readonly object _lock = new();
    private string _appName = "";
    private string _appVersion = "";
    private string _currentScreen = "";
    private string _previousScreen = "";
    private Dictionary<string, JsonElement> _screenData = new();
    private DateTime _lastUpdated = DateTime.Now;

    public string AppName
    {
        get { lock (_lock) return _appName; }
        set { lock (_lock) _appName = value; }
    }

    public string AppVersion
    {
        get { lock (_lock) return _appVersion; }
        set { lock (_lock) _appVersion = value; }
    }

    public string CurrentScreen { get { lock (_lock) return _currentScreen; } }
    public string PreviousScreen { get { lock (_lock) return _previousScreen; } }
    public DateTime LastUpdated { get { lock (_lock) return _lastUpdated; } }

    /// <summary>
    /// Returns a copy of the current screen data. Safe to enumerate on a background thread.
    /// </summary>
    public Dictionary<string, JsonElement> ScreenData
    {
        // Only the dictionary is copied; the JsonElement values inside it are the same elements.
        get { lock (_lock) return new Dictionary<string, JsonElement>(_screenData); }
    }

    /// <summary>
    /// Merge a partial data update without changing the current screen.
    /// </summary>
    public void MergeData(Dictionary<string, JsonElement>? updates)
    {
        // Null or empty input returns early and leaves LastUpdated unchanged.
        if (updates == null || updates.Count == 0) return;
        lock (_lock)
        {
            foreach (var kv in updates)
            {
                // Normalize "percent" to "progress"
                var key = kv.Key == "percent" ? "progress" : kv.Key;
                // Later keys win. If one update holds both "percent" and "progress", whichever
                // enumerates last is kept.
                _screenData[key] = kv.Value;
            }
            _lastUpdated = DateTime.Now;
        }
    }

    public void UpdateScreen(string screen, Dictionary<string, JsonElement>? data = null, bool clearHistory = false)
    {
        lock (_lock)
        {
            // Shifts even when the same screen is reported again, so PreviousScreen can equal
            // CurrentScreen.
            _previousScreen = _currentScreen;
            _currentScreen = screen;
            if (clearHistory)
            {
                // Reset with null data empties the dictionary. This path copies keys as given, so
                // a "percent" key is not renamed to "progress".
                _screenData = data != null ? new Dictionary<string, JsonElement>(data) : new();
            }
            else if (data != null)
            {
                // Merge incoming data without wiping fields from earlier events.
                // Normalize "percent" to "progress"
                foreach (var kv in data)
                {
                    // Same rename as MergeData, so the merge path and MergeData store progress
                    // under one key.
                    var key = kv.Key == "percent" ? "progress" : kv.Key;
                    _screenData[key] = kv.Value;
                }
            }
            // Updated even when data is null, because the screen itself changed.
            _lastUpdated = DateTime.Now;
        }
    }

    /// <summary>
    /// Get a snapshot for LLM prompt injection.
    /// </summary>
    public (string Screen, string PreviousScreen, Dictionary<string, JsonElement> Data) Snapshot()
    {
        lock (_lock)
        {
            // All three values come from one lock, so they are consistent with each other.
            return (_currentScreen, _previousScreen, new Dictionary<string, JsonElement>(_screenData));
        }
    }

    /// <summary>
    /// Build the context string for LLM system prompt injection.
    /// </summary>
    public string ToPromptString()
    {
        lock (_lock)
        {
            var sb = new System.Text.StringBuilder();
            // Printed even when the app name and version were never set.
            sb.AppendLine($"Application: {_appName} v{_appVersion}");
            sb.AppendLine($"Current Screen: {_currentScreen}");
            if (!string.IsNullOrEmpty(_previousScreen))
                sb.AppendLine($"Previous Screen: {_previousScreen}");
            if (_screenData.Count > 0)
            {
                sb.AppendLine("Screen Data:");
                foreach (var kv in _screenData)
                    sb.AppendLine($"  {kv.Key}: {kv.Value}");
            }
            return sb.ToString();
        }
    }
}
