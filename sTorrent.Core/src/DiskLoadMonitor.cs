namespace sTorrent.Core;

/// <summary>
/// Watches the bytes waiting to be written to disk. When they stay high for several seconds the
/// disk does not keep up with the download, and the status bar says so.
/// </summary>
public sealed class DiskLoadMonitor : IDisposable
{
    /// <summary>Pending bytes above this count as a backlog.</summary>
    public const long BacklogBytes = 32L * 1024 * 1024;
    /// <summary>Seconds in a row with a backlog before the disk counts as overloaded.</summary>
    public const int BacklogSeconds = 5;

    private readonly Func<long> _pendingWriteBytes;
    private readonly Timer? _timer;
    private int _secondsBehind;

    /// <param name="sampleEverySecond">False: no sampling, the disk never counts as overloaded.</param>
    public DiskLoadMonitor(Func<long> pendingWriteBytes, bool sampleEverySecond)
    {
        _pendingWriteBytes = pendingWriteBytes;
        if (sampleEverySecond)
            _timer = new Timer(_ => Sample(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    public bool Overloaded => _secondsBehind >= BacklogSeconds;

    private void Sample()
    {
        try
        {
            _secondsBehind = _pendingWriteBytes() > BacklogBytes ? _secondsBehind + 1 : 0;
        }
        catch (Exception)
        {
            // The engine is gone or not started: nothing waits to be written.
            _secondsBehind = 0;
        }
    }

    public void Dispose() => _timer?.Dispose();
}
