using System.IO.Pipes;
using System.Text;

namespace sTorrent;

/// <summary>
/// Only one copy of sTorrent may run (like uTorrent/BitComet): torrents and magnet links arrive
/// through the shell association while the app is already open, so they are handed to
/// the running copy through a named pipe instead of starting a second window.
/// </summary>
internal sealed class SingleInstance : IDisposable
{
    /// <summary>
    /// The per-user suffix keeps each Windows account to its own copy; mutex and pipe share this
    /// name, so two users can run sTorrent side by side.
    /// </summary>
    private static readonly string Id = "sTorrent-" + Environment.UserName;

    private readonly Mutex _mutex;
    private readonly CancellationTokenSource _cts = new();

    private SingleInstance(Mutex mutex) => _mutex = mutex;

    /// <summary>
    /// Claims this session as the single instance. If another copy is already running, the
    /// arguments (a torrent file or a magnet link) are handed to it through the pipe instead
    /// and null is returned.
    /// </summary>
    public static SingleInstance? TryStart(string[] args)
    {
        // Creating the mutex with initial ownership is the check itself: owned is false only when
        // another process of this user already holds it.
        var mutex = new Mutex(true, Id, out bool owned);
        if (owned)
            return new SingleInstance(mutex);
        mutex.Dispose();
        // A second launch with no arguments still connects and sends an empty payload, which the
        // listener splits into an empty array.
        SendToRunningInstance(args);
        return null;
    }

    private static void SendToRunningInstance(string[] args)
    {
        try
        {
            using var pipe = new NamedPipeClientStream(".", Id, PipeDirection.Out);
            // If the running copy is between two pipe instances or hung, the arguments are dropped
            // after three seconds instead of blocking the launch.
            pipe.Connect(timeout: 3000);
            var payload = Encoding.UTF8.GetBytes(string.Join('\n', args));
            pipe.Write(payload);
        }
        catch (Exception ex) when (ex is IOException or TimeoutException) { }
    }

    /// <summary>Starts listening for arguments sent by another launch.</summary>
    public void Listen(Action<string[]> onArgs)
    {
        // One server instance at a time, recreated after every client, so launches arriving
        // together queue on Connect and are served in turn.
        _ = Task.Run(async () =>
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    using var server = new NamedPipeServerStream(
                        Id, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await server.WaitForConnectionAsync(_cts.Token);
                    using var reader = new StreamReader(server, Encoding.UTF8);
                    var text = await reader.ReadToEndAsync(_cts.Token);
                    // Arguments are joined with newlines by the sender, so an argument containing
                    // a newline would be split into two here.
                    onArgs(text.Split('\n').Select(a => a.Trim()).Where(a => a.Length > 0).ToArray());
                }
                catch (OperationCanceledException) { break; }
                catch (IOException) { }
            }
        });
    }

    public void Dispose()
    {
        _cts.Cancel();
        // ReleaseMutex throws unless called on the thread that created the mutex in TryStart, so
        // Dispose must run on that thread.
        _mutex.ReleaseMutex();
        _mutex.Dispose();
    }
}
