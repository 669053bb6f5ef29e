/*
 * Keeps lifetime byte, run-time, torrent and launch counters saved to and loaded from a JSON file,
 * while session figures and connection counts are left out of serialization. StartSession sets the
 * session start and counts a launch, AddTraffic feeds session and lifetime counters, and
 * OnPeerConnected tallies connections by direction.
 */
using System.Text.Json.Serialization;
using MonoTorrent;

namespace sTorrent.Core;

/// <summary>
/// Lifetime usage counters, with per-session figures alongside.
/// </summary>
public sealed class UsageStatistics
{
    public long TotalDownloaded { get; set; }
    public long TotalUploaded { get; set; }
    public long RunSeconds { get; set; }
    public int TorrentsAdded { get; set; }
    public int Launches { get; set; }

    [JsonIgnore]
    public long SessionDownloaded { get; private set; }

    [JsonIgnore]
    public long SessionUploaded { get; private set; }

    [JsonIgnore]
    public DateTime SessionStart { get; private set; } = DateTime.Now;

    [JsonIgnore]
    public int IncomingConnections => Volatile.Read(ref _incoming);

    [JsonIgnore]
    public int OutgoingConnections => Volatile.Read(ref _outgoing);

    /// <summary>
    /// Updated with Interlocked and read with Volatile, unlike the other counters, which use plain
    /// reads and writes.
    /// </summary>
    private int _incoming, _outgoing;

    [JsonIgnore]
    public int Handshakes => IncomingConnections + OutgoingConnections;

    [JsonIgnore]
    public double Ratio => TotalDownloaded == 0
        ? 0
        : (double)TotalUploaded / TotalDownloaded;

    public static string FilePath =>
        Path.Combine(AppPaths.DataDirectory, "statistics.json");

    public static UsageStatistics Load() => JsonFile.Load<UsageStatistics>(FilePath);

    public void Save() => JsonFile.Save(FilePath, this);

    public void StartSession(DateTime now)
    {
        SessionStart = now;
        Launches++;
    }

    // Run time is whole seconds, but small/short intervals must not vanish under
    // integer division.
    private double _runFraction;

    public void AddTraffic(long downloaded, long uploaded, TimeSpan elapsed)
    {
        // Negative amounts are clamped to zero, so the totals never decrease.
        downloaded = Math.Max(0, downloaded);
        uploaded = Math.Max(0, uploaded);
        SessionDownloaded += downloaded;
        SessionUploaded += uploaded;
        TotalDownloaded += downloaded;
        TotalUploaded += uploaded;

        // Carries the sub-second remainder across calls: 0.4 s and then 0.7 s gives 1.1, which
        // adds 1 to RunSeconds and keeps 0.1 for the next call.
        _runFraction += Math.Max(0, elapsed.TotalSeconds);
        var whole = (long)_runFraction;
        RunSeconds += whole;
        _runFraction -= whole;
    }

    /// <summary>Counts a new peer connection by its direction.</summary>
    public void OnPeerConnected(Direction direction)
    {
        // Any direction other than Incoming counts as outgoing.
        if (direction == Direction.Incoming)
            Interlocked.Increment(ref _incoming);
        else
            Interlocked.Increment(ref _outgoing);
    }
}
