// STAND-IN for the vendor's AI proxy, not the real service. It lets the assistant be tried on one
// machine: it answers POST /AIProxy.ashx in the shape AiClient reads, building each reply from the
// request (a tool_use block when the last user message names one of the request's tools, else a
// text block from that message and the live screen context), and stores crash reports.
//
//   dotnet run --project stubs/AiProxy -- --urls http://127.0.0.1:5080 [--unavailable] [--demo-quota N]
//
// --unavailable answers 503 to everything (the server-side switch that makes the assistant exit at
// start); --demo-quota sets how many requests a device that is not activated gets (default 20).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var unavailable = args.Contains("--unavailable");
var quotaAt = Array.IndexOf(args, "--demo-quota");
var demoQuota = quotaAt >= 0 ? int.Parse(args[quotaAt + 1]) : 20;
var hostArgs = args.Where((arg, i) => arg != "--unavailable" && (quotaAt < 0 || (i != quotaAt && i != quotaAt + 1))).ToArray();

var app = WebApplication.CreateBuilder(hostArgs).Build();
var requestsPerDevice = new ConcurrentDictionary<string, int>();
var reportFile = Path.Combine(AppContext.BaseDirectory, "crash-reports.log");
var reportLock = new object();

app.Use(async (context, next) =>
{
    if (unavailable) context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
    else await next();
});

app.MapPost("/AIProxy.ashx", async (HttpRequest request) =>
{
    if (!request.Headers.ContainsKey("X-App-Token"))
        return Results.StatusCode(StatusCodes.Status401Unauthorized);

    var body = await JsonNode.ParseAsync(request.Body) as JsonObject;
    // The assistant's start-up probe sends {}.
    if (body?["messages"] is not JsonArray messages)
        return Results.Ok();

    var device = request.Headers["X-Device-Id"].ToString();
    var count = requestsPerDevice.AddOrUpdate(device, 1, (_, n) => n + 1);
    if (request.Headers["X-Is-Activated"] != "true" && count > demoQuota)
        return Results.Json(new { quota = demoQuota }, statusCode: StatusCodes.Status429TooManyRequests);

    var userMessage = messages.LastOrDefault(m => (string?)m?["role"] == "user")?["content"]?.ToString() ?? "";
    var words = Regex.Split(userMessage, @"[^\w=.:\\-]+");
    var toolNames = (body["tools"] as JsonArray ?? new JsonArray()).Select(t => (string?)t?["name"]);
    var tool = words.FirstOrDefault(w => toolNames.Contains(w));

    JsonObject block;
    if (tool is not null)
    {
        var input = new JsonObject();
        foreach (Match m in Regex.Matches(userMessage, @"(\w+)=([^\s,;]+)"))
            input[m.Groups[1].Value] = m.Groups[2].Value;
        block = new JsonObject { ["type"] = "tool_use", ["id"] = "toolu_" + Guid.NewGuid().ToString("N"), ["name"] = tool, ["input"] = input };
    }
    else
    {
        // The second system block is the live context: a heading between rule lines, then the screen.
        var live = body["system"]?[1]?["text"]?.ToString() ?? "";
        var screen = live.Split('\n').Select(l => l.Trim())
            .FirstOrDefault(l => l.Length > 0 && !l.StartsWith('═') && l != "CURRENT LIVE SCREEN CONTEXT") ?? "";
        block = new JsonObject { ["type"] = "text", ["text"] = $"You asked: \"{userMessage}\". What I see: {screen}" };
    }

    var replyLength = block.ToJsonString().Length;
    return Results.Json(new JsonObject
    {
        ["content"] = new JsonArray(block),
        ["stop_reason"] = tool is null ? "end_turn" : "tool_use",
        ["usage"] = new JsonObject
        {
            // About four characters a token.
            ["input_tokens"] = Math.Max(1, ((body["system"]?.ToJsonString().Length ?? 0) + messages.ToJsonString().Length) / 4),
            ["output_tokens"] = Math.Max(1, replyLength / 4)
        }
    });
});

app.MapPost("/CrashReport.ashx", async (HttpRequest request) =>
{
    var report = await new StreamReader(request.Body).ReadToEndAsync();
    lock (reportLock) File.AppendAllText(reportFile, $"[{DateTime.Now:O}] {report}{Environment.NewLine}");
    return Results.Ok();
});

app.Run();
