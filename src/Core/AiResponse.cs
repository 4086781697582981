/*
 * Holds one assistant reply: its text, any commands it carries, and a stop reason.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using ZendeRia.Models;

namespace ZendeRia.Core;

public class AiResponse
{
    public string Text { get; set; } = "";
    public List<AssistantCommand> Commands { get; set; } = [];
    public string StopReason { get; set; } = "";
    public bool HasCommands => Commands.Count > 0;
}
