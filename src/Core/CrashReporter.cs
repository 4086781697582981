using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace ZendeRia.Core;

/// <summary>
/// Posts a crash reason and the tail of the crash log as JSON to CrashReport.ashx on the AI
/// proxy's host. Short timeout; every failure is swallowed.
/// </summary>
public static class CrashReporter
{
    private const int LogTailChars = 16_000;
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    public static void SendSync(string reason)
    {
        try { PostAsync(reason).GetAwaiter().GetResult(); }
        catch { }
    }

    public static void SendBackground(string reason) => _ = Task.Run(() => SendSync(reason));

    private static async Task PostAsync(string reason)
    {
        var url = new Uri(new Uri(AiClient.ProxyUrl), "CrashReport.ashx");
        var body = JsonSerializer.Serialize(new
        {
            reason,
            version = typeof(CrashReporter).Assembly.GetName().Version?.ToString() ?? "",
            os = Environment.OSVersion.ToString(),
            time = DateTime.UtcNow,
            log = CrashLogger.ReadTail(LogTailChars)
        });
        using var http = new HttpClient { Timeout = Timeout };
        using var content = new StringContent(body, Encoding.UTF8, "application/json");
        using var _ = await http.PostAsync(url, content);
    }
}
