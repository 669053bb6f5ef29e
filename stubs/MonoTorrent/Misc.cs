// Stand-in for MonoTorrent, written from sTorrent's calls only: trackers (listed, never contacted), DHT, transport and disk enums.
namespace MonoTorrent.Trackers
{
    public enum TrackerState { NotYetContacted, Connecting, Updating, Ok, Offline, InvalidResponse, Error }

    public readonly struct ScrapeInfo
    {
        public int Complete { get; }
        public int Downloaded { get; }
        public int Incomplete { get; }
    }

    public interface ITracker
    {
        Uri Uri { get; }
        TrackerState Status { get; }
        string WarningMessage { get; }
        string FailureMessage { get; }
        TimeSpan UpdateInterval { get; }
        TimeSpan TimeSinceLastAnnounce { get; }
    }

    public sealed class TrackerTier
    {
        internal TrackerTier(IEnumerable<ITracker> trackers) => Trackers = [.. trackers];

        public IList<ITracker> Trackers { get; }
        public ITracker ActiveTracker => Trackers[0];
        /// <summary>Stays empty: no tracker is scraped without a network.</summary>
        public Dictionary<InfoHash, ScrapeInfo> ScrapeInfo { get; } = [];
    }

    public interface ITrackerManager
    {
        IList<TrackerTier> Tiers { get; }
        Task AddTrackerAsync(Uri trackerUri);
        Task<bool> RemoveTrackerAsync(ITracker tracker);
        Task ScrapeAsync(CancellationToken token);
    }

    /// <summary>A tracker that is never contacted.</summary>
    internal sealed class IdleTracker(Uri uri) : ITracker
    {
        public Uri Uri { get; } = uri;
        /// <summary>
        /// The status stays NotYetContacted for good in this stub, unlike MonoTorrent, where a
        /// tracker's status changes as its announces succeed or fail.
        /// </summary>
        public TrackerState Status => TrackerState.NotYetContacted;
        public string WarningMessage => "";
        public string FailureMessage => "";
        public TimeSpan UpdateInterval => TimeSpan.Zero;
        public TimeSpan TimeSinceLastAnnounce => TimeSpan.Zero;
    }

    /// <summary>The tiers of the announce URLs; URLs that are not absolute URIs are left out.</summary>
    internal sealed class TrackerManager : ITrackerManager
    {
        internal TrackerManager(IEnumerable<IList<string>> tiers)
        {
            foreach (var tier in tiers)
            {
                var trackers = tier.Select(u => Uri.TryCreate(u, UriKind.Absolute, out var uri) ? new IdleTracker(uri) : null).OfType<ITracker>().ToList();
                if (trackers.Count > 0) Tiers.Add(new TrackerTier(trackers));
            }
        }

        public IList<TrackerTier> Tiers { get; } = [];

        /// <summary>The new tracker gets a tier of its own.</summary>
        public Task AddTrackerAsync(Uri trackerUri)
        {
            lock (Tiers) Tiers.Add(new TrackerTier([new IdleTracker(trackerUri)]));
            return Task.CompletedTask;
        }

        public Task<bool> RemoveTrackerAsync(ITracker tracker)
        {
            lock (Tiers)
                foreach (var tier in Tiers)
                    if (tier.Trackers.Remove(tracker))
                    {
                        if (tier.Trackers.Count == 0) Tiers.Remove(tier);
                        return Task.FromResult(true);
                    }
            return Task.FromResult(false);
        }

        /// <summary>
        /// This returns a finished task without contacting any tracker, unlike MonoTorrent, which
        /// sends scrape requests to the trackers.
        /// </summary>
        public Task ScrapeAsync(CancellationToken token) => Task.CompletedTask;
    }
}

namespace MonoTorrent.Connections
{
    public enum EncryptionType { PlainText, RC4Header, RC4Full }
}

namespace MonoTorrent.Connections.Peer
{
    public enum PeerTransport { Tcp, Utp }
}

namespace MonoTorrent.Dht
{
    public enum DhtState { NotReady, Ready }

    public interface IDht
    {
        DhtState State { get; }
    }

    /// <summary>Never bootstraps without a network.</summary>
    internal sealed class IdleDht : IDht
    {
        public DhtState State => DhtState.NotReady;
    }
}

namespace MonoTorrent.PieceWriter
{
    public enum CachePolicy { WritesOnly, ReadsAndWrites }

    public enum FileCreationOptions { PreferSparse, PreferPreallocation }
}
