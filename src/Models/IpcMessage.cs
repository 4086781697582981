using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZendeRia.Models;

/// <summary>
/// Inbound IPC message from a host application.
/// </summary>
public class IpcMessage
{
    /// <summary>Event type identifier.</summary>
    [JsonPropertyName("event")]
    public IpcEventType Event { get; set; }

    /// <summary>Name of the sending application.</summary>
    [JsonPropertyName("app")]
    public string App { get; set; } = "";

    /// <summary>Version string of the sending application. Empty when unknown.</summary>
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    /// <summary>PID of the sending process.</summary>
    [JsonPropertyName("pid")]
    public int Pid { get; set; }

    /// <summary>Current screen / view name (e.g. "Scan Results", "Video Results").</summary>
    [JsonPropertyName("screen")]
    public string Screen { get; set; } = "";

    /// <summary>Session identifier (e.g. scan ID, export job ID).</summary>
    [JsonPropertyName("session_id")]
    public string SessionId { get; set; } = "";

    /// <summary>Event payload - fields depend on event type.</summary>
    [JsonPropertyName("data")]
    public Dictionary<string, JsonElement>? Data { get; set; }

    /// <summary>Message timestamp (UTC).</summary>
    [JsonPropertyName("timestamp")]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Outbound command sent to a host application.
/// </summary>
public class AssistantCommand
{
    /// <summary>Command name (e.g. "highlight").</summary>
    [JsonPropertyName("command")]
    public string Command { get; set; } = "";

    /// <summary>Command parameters.</summary>
    [JsonPropertyName("params")]
    public Dictionary<string, string>? Params { get; set; }
}

/// <summary>
/// JsonSerializer options shared across the IPC layer.
/// Enum values are serialized by their member names.
/// </summary>
public static class IpcJsonOptions
{
    /// <summary>
    /// One instance is shared by the whole IPC layer; changing it changes every read and write.
    /// Case-insensitive matching accepts "Event" as well as "event". With the string enum
    /// converter, Event is written as a member name; on read it takes a name or a number, and an
    /// unknown name makes deserialization throw. Null Params and Data are left out of outgoing
    /// JSON.
    /// </summary>
    public static readonly JsonSerializerOptions Default = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() }
    };
}
