/*
 * Runs AiClient against a local HttpListener that ZENDERIA_PROXY_URL points at. Each test starts
 * SendAsync first and then answers the waiting request with AnswerAsync, which returns the JSON
 * body and the X-Is-Activated header that were sent. The tests check how replies turn into text
 * and commands, how the system prompt and messages are laid out, and which message each refusal
 * status gives. A 402 marks the client expired, and later calls then fail without a request.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using ZendeRia.Core;

namespace ZendeRia.Tests;

/// <summary>
/// AiClient against an HttpListener on 127.0.0.1 that ZENDERIA_PROXY_URL points at.
/// </summary>
public class AiClientTests : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly AiClient _ai = new() { RenewalUrl = "https://renew.example/buy" };

    public AiClientTests()
    {
        // Binding to port 0 lets the OS pick a free port; the probe is stopped so that the
        // listener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        // The client sends its requests here, so every call in these tests reaches _listener.
        Environment.SetEnvironmentVariable("ZENDERIA_PROXY_URL", $"http://127.0.0.1:{port}/AIProxy.ashx");
    }

    public void Dispose()
    {
        // Cleared so that later tests do not send to a listener that is closed.
        Environment.SetEnvironmentVariable("ZENDERIA_PROXY_URL", null);
        _listener.Close();
    }

    /// <summary>Answers the next request with the status and body; returns what was asked.</summary>
    private async Task<(JsonElement Body, string? Activated)> AnswerAsync(int status, string body)
    {
        var context = await _listener.GetContextAsync();
        using var reader = new StreamReader(context.Request.InputStream);
        // Clone makes the element independent of the JsonDocument, which is not kept.
        var request = JsonDocument.Parse(await reader.ReadToEndAsync()).RootElement.Clone();
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
        return (request, context.Request.Headers["X-Is-Activated"]);
    }

    private Task<AiResponse> SendAsync() => _ai.SendAsync("static prompt", "live context",
        new[] { new ConversationTurn("user", "hello"), new ConversationTurn("assistant", "hi") }, "scan my drive");

    [Fact]
    public async Task A_reply_with_text_and_tool_use_gives_Text_and_Commands()
    {
        // Started before answering, since AnswerAsync blocks until the request arrives.
        var sending = SendAsync();
        var (request, activated) = await AnswerAsync(200, """
            {"content":[{"type":"text","text":"Starting the scan."},
                        {"type":"tool_use","id":"t1","name":"start_scan","input":{"drive_letter":"D","retries":2}}],
             "stop_reason":"tool_use","usage":{"input_tokens":900,"output_tokens":20,"cache_read_input_tokens":800}}
            """).Within();
        var reply = await sending.Within();

        Assert.Equal("Starting the scan.", reply.Text);
        Assert.Equal("tool_use", reply.StopReason);
        var command = Assert.Single(reply.Commands);
        Assert.Equal("start_scan", command.Command);
        // Tool input values come back as strings, so the number 2 becomes "2".
        Assert.Equal("D", command.Params!["drive_letter"]);
        Assert.Equal("2", command.Params["retries"]);

        var system = request.GetProperty("system");
        Assert.Equal("static prompt", system[0].GetProperty("text").GetString());
        Assert.Equal("live context", system[1].GetProperty("text").GetString());
        // History turns come first in order, and the new user text is the last message.
        Assert.Equal(new[] { "user:hello", "assistant:hi", "user:scan my drive" },
            request.GetProperty("messages").EnumerateArray()
                .Select(m => m.GetProperty("role").GetString() + ":" + m.GetProperty("content").GetString()));
        Assert.Equal("false", activated);
    }

    [Fact]
    public async Task Payment_required_marks_expired_and_the_next_call_throws_without_a_request()
    {
        var sending = SendAsync();
        await AnswerAsync(402, "{}").Within();

        var first = await Assert.ThrowsAsync<HttpRequestException>(() => sending.Within());
        Assert.Contains("[Renew Now](https://renew.example/buy)", first.Message);
        Assert.Contains("subscription has expired", first.Message);
        Assert.True(_ai.IsExpired);

        // The listener is never asked to answer, so a call that did send a request would hang, and
        // Within(5) would fail the test.
        var second = await Assert.ThrowsAsync<HttpRequestException>(() => SendAsync().Within(5));
        Assert.Equal(first.Message, second.Message);
    }

    /// <summary>
    /// The three 429 cases differ only in the body: a rate_limit_error type, a quota of 0, or a
    /// quota of 7, whose number shows up in the message.
    /// </summary>
    [Theory]
    [InlineData(429, """{"error":{"type":"rate_limit_error"}}""", "The AI Assistant is busy right now.")]
    [InlineData(429, """{"quota":0}""", "Lifetime license included one month of AI Assistant access")]
    [InlineData(429, """{"quota":7}""", "Demo Version. Your 7 free AI requests are over.")]
    [InlineData(401, "{}", "The AI Assistant is currently unavailable.")]
    [InlineData(503, "{}", "The AI Assistant is temporarily unavailable.")]
    public async Task Refusals_give_their_messages(int status, string body, string expected)
    {
        var sending = SendAsync();
        await AnswerAsync(status, body).Within();

        var error = await Assert.ThrowsAsync<HttpRequestException>(() => sending.Within());
        Assert.Contains(expected, error.Message);
        // Only 402 marks the client expired; none of these refusals do.
        Assert.False(_ai.IsExpired);
    }
}
