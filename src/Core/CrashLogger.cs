using System.IO;
using System.Text;

namespace ZendeRia.Core;

/// <summary>
/// Appends timestamped lines to ZendeRia_crash.log in the temp folder. Every call swallows its own
/// failures, so logging never breaks the caller.
/// </summary>
public static class CrashLogger
{
    private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "ZendeRia_crash.log");
    private static readonly object _lock = new();

    /// <summary>Marks the start of a run with the process, version and OS.</summary>
    public static void WriteSessionHeader()
    {
        var version = typeof(CrashLogger).Assembly.GetName().Version;
        Write($"===== ZendeRia {version} started, pid {Environment.ProcessId}, {Environment.OSVersion} =====");
    }

    public static void Log(string text) => Write(text);

    public static void Log(Exception ex, string context) => Write($"[ERROR] {context}: {ex}");

    /// <summary>The last maxChars characters of the log, or "" when it cannot be read.</summary>
    internal static string ReadTail(int maxChars)
    {
        try
        {
            string text;
            lock (_lock)
            {
                using var stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var reader = new StreamReader(stream, Encoding.UTF8);
                text = reader.ReadToEnd();
            }
            return text.Length > maxChars ? text[^maxChars..] : text;
        }
        catch { return ""; }
    }

    private static void Write(string text)
    {
        try
        {
            lock (_lock)
            {
                using var stream = new FileStream(LogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                using var writer = new StreamWriter(stream, Encoding.UTF8);
                writer.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {text}");
            }
        }
        catch { }
    }
}
