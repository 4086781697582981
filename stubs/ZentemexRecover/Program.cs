// STAND-IN for Zentemex Recover, the host program the assistant serves; it is not that program.
// It connects to the assistant's pipe ZendeRia_IPC, sends each line of its standard input (one
// IpcMessage in JSON a line) and prints each command line the assistant sends back, until the
// assistant closes the pipe or the user presses Ctrl+C.
//
//   dotnet run --project stubs/ZentemexRecover < stubs/ZentemexRecover/events.jsonl
using System.IO.Pipes;

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.Cancel();
};

using var pipe = new NamedPipeClientStream(".", "ZendeRia_IPC", PipeDirection.InOut, PipeOptions.Asynchronous);
Console.Error.WriteLine("Connecting to the assistant on pipe ZendeRia_IPC...");
try
{
    await pipe.ConnectAsync(stop.Token);
}
catch (OperationCanceledException)
{
    return;
}
Console.Error.WriteLine("Connected.");

using var reader = new StreamReader(pipe);
using var writer = new StreamWriter(pipe) { AutoFlush = true };

_ = Task.Run(async () =>
{
    try
    {
        while (await Console.In.ReadLineAsync() is { } line)
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            await writer.WriteLineAsync(line);
            Console.Error.WriteLine("sent: " + line);
        }
    }
    catch (IOException)
    {
        // The assistant closed the pipe; the loop below ends too.
    }
});

try
{
    while (await reader.ReadLineAsync(stop.Token) is { } command)
        Console.WriteLine("command: " + command);
    Console.Error.WriteLine("The assistant closed the pipe.");
}
catch (OperationCanceledException)
{
}
catch (IOException)
{
    Console.Error.WriteLine("The assistant closed the pipe.");
}
