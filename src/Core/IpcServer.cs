using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using ZendeRia.Models;

namespace ZendeRia.Core;

/// <summary>
/// Named-pipe server that Zentemex Recover connects to. Several clients may be connected at once.
/// Each line a client writes is one <see cref="IpcMessage"/> in JSON; each command sent back is
/// one JSON line to every connected client.
/// </summary>
public sealed class IpcServer : IDisposable
{
    public const string PipeName = "ZendeRia_IPC";

    private static readonly UTF8Encoding Utf8 = new(encoderShouldEmitUTF8Identifier: false);
    private readonly CancellationTokenSource _cts = new();
    private readonly List<StreamWriter> _clients = new();

    /// <summary>Raised on the connection's own thread for each message read.</summary>
    public event EventHandler<IpcMessage>? MessageReceived;

    public void Start() => _ = Task.Run(AcceptLoopAsync);

    private async Task AcceptLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try
            {
                await pipe.WaitForConnectionAsync(_cts.Token);
            }
            catch (Exception ex)
            {
                pipe.Dispose();
                if (_cts.IsCancellationRequested) return;
                CrashLogger.Log(ex, "[IPC] waiting for a client failed");
                try { await Task.Delay(1000, _cts.Token); } catch (OperationCanceledException) { return; }
                continue;
            }
            _ = Task.Run(() => ServeClientAsync(pipe));
        }
    }

    private async Task ServeClientAsync(NamedPipeServerStream pipe)
    {
        var writer = new StreamWriter(pipe, Utf8) { AutoFlush = true };
        lock (_clients) _clients.Add(writer);
        try
        {
            using var reader = new StreamReader(pipe, Utf8);
            string? line;
            while ((line = await reader.ReadLineAsync(_cts.Token)) != null)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                try
                {
                    var message = JsonSerializer.Deserialize<IpcMessage>(line, IpcJsonOptions.Default);
                    if (message != null) MessageReceived?.Invoke(this, message);
                }
                catch (Exception ex)
                {
                    // A bad line or a failing handler skips this message only.
                    CrashLogger.Log(ex, "[IPC] message skipped: " + (line.Length > 200 ? line[..200] : line));
                }
            }
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or ObjectDisposedException)
        {
            // The client went away or the server is stopping.
        }
        finally
        {
            lock (_clients) _clients.Remove(writer);
            pipe.Dispose();
        }
    }

    /// <summary>Writes the command as one JSON line to every connected client.</summary>
    public void SendCommand(AssistantCommand command)
    {
        var line = JsonSerializer.Serialize(command, IpcJsonOptions.Default);
        StreamWriter[] clients;
        lock (_clients) clients = _clients.ToArray();
        foreach (var writer in clients)
        {
            try
            {
                lock (writer) writer.WriteLine(line);
            }
            catch (Exception ex)
            {
                CrashLogger.Log(ex, "[IPC] command not delivered: " + command.Command);
            }
        }
    }

    /// <summary>Stops listening and closes every connection.</summary>
    public void Dispose()
    {
        _cts.Cancel();
        lock (_clients)
        {
            foreach (var writer in _clients)
            {
                try { writer.BaseStream.Dispose(); } catch { }
            }
            _clients.Clear();
        }
    }
}
