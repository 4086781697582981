/*
 * Drives IpcServer through a real named-pipe client. ConnectAsync starts the server, subscribes to
 * MessageReceived and connects to IpcServer.PipeName. Received messages are pushed into a channel
 * so that tests can await them in order. One test sends an AppStarted line and reads back a
 * command written as a single JSON line; the other checks that bad lines and a throwing handler do
 * not end the connection.
 */
using System.IO.Pipes;
using System.Text.Json;
using System.Threading.Channels;
using ZendeRia.Core;
using ZendeRia.Models;

namespace ZendeRia.Tests;

public class IpcServerTests
{
    private const string SessionId = "0f8fad5b-d9cb-469f-a165-70867728950e";

    /// <summary>
    /// The optional handler runs before the message is written to the channel, so a handler that
    /// throws keeps that message out of it.
    /// </summary>
    private static async Task<(IpcServer Server, Channel<IpcMessage> Received, NamedPipeClientStream Client)> ConnectAsync(
        Action<IpcMessage>? handler = null)
    {
        var server = new IpcServer();
        var received = Channel.CreateUnbounded<IpcMessage>();
        server.MessageReceived += (_, message) =>
        {
            handler?.Invoke(message);
            received.Writer.TryWrite(message);
        };
        server.Start();
        var client = new NamedPipeClientStream(".", IpcServer.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Gives up after 10 000 ms if the server has not started listening.
        await client.ConnectAsync(10_000);
        return (server, received, client);
    }

    [Fact]
    public async Task AppStarted_line_is_raised_and_a_command_goes_back_as_one_json_line()
    {
        var (server, received, client) = await ConnectAsync();
        using var _ = server;
        using var reader = new StreamReader(client);
        using var writer = new StreamWriter(client) { AutoFlush = true };

        // The $$$ raw string needs three braces for interpolation, so the JSON braces stay
        // literal.
        await writer.WriteLineAsync(
            $$$"""{"event":"AppStarted","app":"Zentemex Recover","version":"5.1","session_id":"{{{SessionId}}}","data":{"project_id":"P-100"}}""");
        var message = await received.Reader.ReadAsync().AsTask().Within();

        Assert.Equal(IpcEventType.AppStarted, message.Event);
        Assert.Equal("Zentemex Recover", message.App);
        Assert.Equal(SessionId, message.SessionId);
        Assert.Equal("P-100", message.Data!["project_id"].GetString());

        server.SendCommand(new AssistantCommand { Command = "start_scan", Params = new() { ["drive_letter"] = "D" } });
        // The command must arrive as one newline-terminated line, which ReadLineAsync returns
        // whole.
        var line = await reader.ReadLineAsync().Within();

        using var doc = JsonDocument.Parse(line!);
        Assert.Equal("start_scan", doc.RootElement.GetProperty("command").GetString());
        Assert.Equal("D", doc.RootElement.GetProperty("params").GetProperty("drive_letter").GetString());
    }

    [Fact]
    public async Task Malformed_line_and_failing_handler_are_skipped_and_the_connection_goes_on()
    {
        var (server, received, client) = await ConnectAsync(message =>
        {
            if (message.Event == IpcEventType.ErrorOccurred) throw new InvalidOperationException("handler failed");
        });
        using var _ = server;
        using var writer = new StreamWriter(client) { AutoFlush = true };

        // Bad JSON, an unknown event name and an ErrorOccurred whose handler throws are each sent
        // before a valid ScanProgress.
        await writer.WriteLineAsync("{ this is not json");
        await writer.WriteLineAsync("""{"event":"NoSuchEvent"}""");
        await writer.WriteLineAsync($$$"""{"event":"ErrorOccurred","session_id":"{{{SessionId}}}"}""");
        await writer.WriteLineAsync($$$"""{"event":"ScanProgress","session_id":"{{{SessionId}}}","data":{"progress":42}}""");

        // The first message in the channel must be ScanProgress: the unknown event never reaches
        // the handler, and the throwing handler skips TryWrite.
        var message = await received.Reader.ReadAsync().AsTask().Within();
        Assert.Equal(IpcEventType.ScanProgress, message.Event);
        Assert.Equal(42, message.Data!["progress"].GetInt32());
    }
}
