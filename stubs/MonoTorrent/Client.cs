// Stand-in for MonoTorrent, written from sTorrent's calls only: the engine without any network. It keeps torrents,
// settings and file priorities, checks the data on disk and moves through the states; peers, rates and trackers stay idle.
using System.Collections.Immutable;
using System.Net;
using System.Security.Cryptography;
using MonoTorrent.Client;
using MonoTorrent.Connections;
using MonoTorrent.Connections.Peer;
using MonoTorrent.Dht;
using MonoTorrent.PieceWriter;
using MonoTorrent.Trackers;

namespace MonoTorrent
{
    /// <summary>Maps the listen port on the router. Nothing listens in this stand-in, so the engine calls no member.</summary>
    public interface IPortForwarder { }

    public delegate IPortForwarder PortForwarderCreator();

    public sealed class Factories
    {
        private Factories() { }

        public static Factories Default { get; } = new();

        /// <summary>Nothing listens in this stand-in, so the creator is never called.</summary>
        public Factories WithPortForwarderCreator(PortForwarderCreator creator) => this;
    }

    public interface ITorrentManagerFile : ITorrentFile
    {
        Priority Priority { get; }
        /// <summary>The complete path once every piece of the file is present, else the incomplete one.</summary>
        string FullPath { get; }
        string DownloadCompleteFullPath { get; }
        /// <summary>The complete path with ".!mt" when the engine uses partial files.</summary>
        string DownloadIncompleteFullPath { get; }
        ReadOnlyBitField BitField { get; }
    }
}

namespace MonoTorrent.Client
{
    public enum TorrentState { Stopped, Paused, Starting, Downloading, Seeding, Hashing, HashingPaused, Stopping, Error, Metadata, FetchingHashes }

    public enum RemoveMode { CacheDataOnly, KeepAllData }

    public enum Reason { ReadFailure }

    public sealed class Error(Reason reason, Exception exception)
    {
        public Reason Reason { get; } = reason;
        public Exception Exception { get; } = exception;
    }

    /// <summary>
    /// Every property defaults to zero, false or empty in this stub. MonoTorrent's EngineSettings
    /// has non-zero defaults for several of them, such as fast resume saving on and a connection
    /// limit, so code that sets nothing gets other behaviour here.
    /// </summary>
    public sealed record EngineSettings
    {
        public string CacheDirectory { get; init; } = "";
        public bool AutoSaveLoadFastResume { get; init; }
        public bool AutoSaveLoadMagnetLinkMetadata { get; init; }
        public bool AutoSaveLoadDhtCache { get; init; }
        public bool AllowPortForwarding { get; init; }
        public bool AllowLocalPeerDiscovery { get; init; }
        public int MaximumConnections { get; init; }
        /// <summary>Bytes per second, 0 for unlimited.</summary>
        public int MaximumDownloadRate { get; init; }
        public int MaximumUploadRate { get; init; }
        public bool UsePartialFiles { get; init; }
        public bool UsePartFile { get; init; }
        public CachePolicy DiskCachePolicy { get; init; }
        public FileCreationOptions FileCreationOptions { get; init; }
        public ImmutableDictionary<string, IPEndPoint> ListenEndPoints { get; init; } = ImmutableDictionary<string, IPEndPoint>.Empty;
        public bool EnableDht { get; init; }
        public ImmutableArray<PeerTransport> AllowedTransports { get; init; } = ImmutableArray<PeerTransport>.Empty;
        public ImmutableArray<EncryptionType> AllowedEncryption { get; init; } = ImmutableArray<EncryptionType>.Empty;
        public int DiskCacheBytes { get; init; }
    }

    /// <summary>
    /// Only CreateContainingDirectory has a default here. MonoTorrent's TorrentSettings also starts
    /// with DHT and peer exchange allowed and non-zero connection and upload-slot limits, where
    /// this stub starts with false and zero.
    /// </summary>
    public sealed record TorrentSettings
    {
        public bool AllowDht { get; init; }
        public bool AllowPeerExchange { get; init; }
        public int MaximumConnections { get; init; }
        public int MaximumDownloadRate { get; init; }
        public int MaximumUploadRate { get; init; }
        public int UploadSlots { get; init; }
        public bool AllowUpload { get; init; }
        /// <summary>A torrent of several files goes into a folder named after it.</summary>
        public bool CreateContainingDirectory { get; init; } = true;
    }

    /// <summary>Never made: the engine raises no critical exception.</summary>
    public sealed class CriticalExceptionEventArgs : EventArgs
    {
        private CriticalExceptionEventArgs() { }

        public Exception Exception { get; } = null!;
    }

    /// <summary>Never made: no peer connects to this stand-in.</summary>
    public sealed class PeerConnectedEventArgs : EventArgs
    {
        private PeerConnectedEventArgs() { }

        public Direction Direction { get; }
    }

    public sealed class TorrentStateChangedEventArgs(TorrentState oldState, TorrentState newState) : EventArgs
    {
        public TorrentState OldState { get; } = oldState;
        public TorrentState NewState { get; } = newState;
    }

    /// <summary>Pieces known to be present, so no hash check is needed; unhashed pieces do not count.</summary>
    public sealed class FastResume(InfoHashes infoHashes, ReadOnlyBitField bitfield, ReadOnlyBitField unhashedPieces)
    {
        internal InfoHashes InfoHashes { get; } = infoHashes;
        internal ReadOnlyBitField Bitfield { get; } = bitfield;
        internal ReadOnlyBitField UnhashedPieces { get; } = unhashedPieces;
    }

    /// <summary>Transfer counters; nothing is transferred here, so they stay zero.</summary>
    public sealed class ConnectionMonitor
    {
        public long DownloadRate => 0;
        public long UploadRate => 0;
        public long DataBytesReceived => 0;
        public long DataBytesSent => 0;
    }

    public sealed class PeerCounts
    {
        /// <summary>
        /// Always zero in this stub, unlike MonoTorrent, which counts the peers the torrent knows
        /// of and is connected to.
        /// </summary>
        public int Available => 0;
        public int Seeds => 0;
        public int Leechs => 0;
    }

    public sealed class DiskManager
    {
        /// <summary>
        /// Fixed at zero here, whereas MonoTorrent reports the bytes still queued to be written to
        /// disk.
        /// </summary>
        public int PendingWriteBytes => 0;
    }

    public sealed class ConnectionManager
    {
        /// <summary>
        /// Both counts are fixed at zero in this stub, unlike MonoTorrent, which counts the
        /// engine's live and pending peer connections.
        /// </summary>
        public int OpenConnections => 0;
        public int HalfOpenConnections => 0;
    }

    /// <summary>A connected peer. No peer connects to this stand-in, so none is ever made.</summary>
    public sealed class PeerId
    {
        private PeerId() { }

        public Uri Uri { get; } = null!;
        public BEncoding.BEncodedString PeerID { get; } = null!;
        public Software ClientApp { get; }
        public ReadOnlyBitField BitField { get; } = null!;
        public ConnectionMonitor Monitor { get; } = new();
        public bool AmInterested { get; }
        public bool AmChoking { get; }
        public bool IsInterested { get; }
        public bool IsChoking { get; }
        public Direction ConnectionDirection { get; }
        public EncryptionType EncryptionType { get; }
    }

    public sealed class ClientEngine : IDisposable
    {
        private readonly List<TorrentManager> _managers = [];

        public ClientEngine(EngineSettings settings, Factories factories)
        {
            Apply(settings);
        }

        /// <summary>
        /// Handlers are dropped, so none is ever called. MonoTorrent raises this event when the
        /// engine hits a failure it cannot recover from.
        /// </summary>
        public event EventHandler<CriticalExceptionEventArgs>? CriticalException { add { } remove { } }

        internal EngineSettings Settings { get; private set; } = null!;
        public DiskManager DiskManager { get; } = new();
        public ConnectionManager ConnectionManager { get; } = new();
        public IDht Dht { get; } = new IdleDht();

        public Task UpdateSettingsAsync(EngineSettings settings)
        {
            Apply(settings);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The new settings are only stored. The fast resume path, CanUseDht,
        /// CanUseLocalPeerDiscovery, UsePartialFiles and PartFilePath read them later. MonoTorrent
        /// also applies them to the running engine, such as rate limits and listen endpoints.
        /// </summary>
        private void Apply(EngineSettings settings)
        {
            Settings = settings;
        }

        public bool Contains(InfoHashes infoHashes)
        {
            lock (_managers) return _managers.Any(m => m.InfoHashes.Equals(infoHashes));
        }

        public Task<TorrentManager> AddAsync(string metadataPath, string saveDirectory, TorrentSettings settings)
        {
            var torrent = Torrent.Load(File.ReadAllBytes(metadataPath));
            var manager = Add(new TorrentManager(this, torrent, null, saveDirectory, metadataPath, settings));
            LoadFastResume(manager);
            return Task.FromResult(manager);
        }

        public Task<TorrentManager> AddAsync(MagnetLink magnetLink, string saveDirectory, TorrentSettings settings) =>
            Task.FromResult(Add(new TorrentManager(this, null, magnetLink, saveDirectory,
                Path.Combine(Settings.CacheDirectory, "metadata", magnetLink.InfoHashes.V1OrV2.ToHex() + ".torrent"), settings)));

        private TorrentManager Add(TorrentManager manager)
        {
            lock (_managers)
            {
                if (_managers.Any(m => m.InfoHashes.Equals(manager.InfoHashes)))
                    throw new TorrentException($"The torrent {manager.InfoHashes.V1OrV2.ToHex()} is already added.");
                _managers.Add(manager);
            }
            return manager;
        }

        /// <summary>Stops the torrent first. CacheDataOnly also drops its fast resume data; downloaded files always stay.</summary>
        public async Task<bool> RemoveAsync(TorrentManager manager, RemoveMode mode)
        {
            await manager.StopAsync();
            bool removed;
            lock (_managers) removed = _managers.Remove(manager);
            if (removed && mode == RemoveMode.CacheDataOnly && FastResumePath(manager.InfoHashes) is { } path && File.Exists(path))
                File.Delete(path);
            return removed;
        }

        public async Task StopAllAsync(TimeSpan timeout)
        {
            List<TorrentManager> all;
            lock (_managers) all = [.. _managers];
            await Task.WhenAny(Task.WhenAll(all.Select(m => m.StopAsync())), Task.Delay(timeout));
        }

        public void Dispose()
        {
            lock (_managers)
                foreach (var manager in _managers)
                    manager.CancelCheck();
        }

        private string? FastResumePath(InfoHashes infoHashes) =>
            Settings.AutoSaveLoadFastResume && Settings.CacheDirectory.Length > 0
                ? Path.Combine(Settings.CacheDirectory, "fastresume", infoHashes.V1OrV2.ToHex() + ".fresume")
                : null;

        /// <summary>The present pieces of a checked torrent, one bit each, for the next add to load.</summary>
        internal void SaveFastResume(TorrentManager manager)
        {
            if (manager.Torrent is null || !manager.HashChecked || FastResumePath(manager.InfoHashes) is not { } path)
                return;
            // Writes a bare bit array, with piece 0 in the high bit of the first byte and
            // ceil(pieces / 8) bytes in all. For example, 10 pieces give 2 bytes. This is not
            // MonoTorrent's bencoded fast resume record, so files of one kind are not read by the
            // other.
            var bits = manager.Bitfield;
            var bytes = new byte[(bits.Length + 7) / 8];
            for (var i = 0; i < bits.Length; i++)
                if (bits[i]) bytes[i >> 3] |= (byte)(0x80 >> (i & 7));
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { /* the next start hash-checks instead */ }
        }

        /// <summary>Loaded once and deleted, so a crash before the next stop leads to a hash check.</summary>
        private void LoadFastResume(TorrentManager manager)
        {
            if (FastResumePath(manager.InfoHashes) is not { } path || !File.Exists(path))
                return;
            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            var count = manager.Torrent!.PieceCount;
            if (bytes.Length != (count + 7) / 8)
                return;
            var bits = new BitField(count);
            for (var i = 0; i < count; i++)
                bits[i] = (bytes[i >> 3] & (0x80 >> (i & 7))) != 0;
            manager.LoadFastResumeAsync(new FastResume(manager.InfoHashes, bits, new BitField(count)));
        }
    }

    public sealed class TorrentManager
    {
        private readonly ClientEngine _engine;
        private readonly object _gate = new();
        private TorrentSettings _settings;
        private BitField _bitfield;
        private CancellationTokenSource? _checking;
        private Task _check = Task.CompletedTask;
        private int _checkedPieces;

        internal TorrentManager(ClientEngine engine, Torrent? torrent, MagnetLink? magnet, string savePath, string metadataPath, TorrentSettings settings)
        {
            _engine = engine;
            _settings = settings;
            Torrent = torrent;
            InfoHashes = torrent?.InfoHashes ?? magnet!.InfoHashes;
            MagnetLink = magnet ?? new MagnetLink(InfoHashes, torrent!.Name, torrent.AnnounceUrls.SelectMany(t => t).Distinct().ToList(), torrent.Size);
            SavePath = Path.GetFullPath(savePath);
            MetadataPath = metadataPath;
            _bitfield = new BitField(torrent?.PieceCount ?? 0);
            Files = torrent?.Files.Select(f => (ITorrentManagerFile)new ManagerFile(this, (TorrentFileInfo)f)).ToList() ?? [];
            TrackerManager = new TrackerManager(torrent?.AnnounceUrls ?? magnet!.AnnounceUrls.Select(u => (IList<string>)[u]));
        }

        /// <summary>
        /// Handlers are dropped and no peer ever connects. MonoTorrent raises this event for each
        /// new peer connection.
        /// </summary>
        public event EventHandler<PeerConnectedEventArgs>? PeerConnected { add { } remove { } }
        public event EventHandler<TorrentStateChangedEventArgs>? TorrentStateChanged;

        public TorrentState State { get; private set; } = TorrentState.Stopped;
        public Error? Error { get; private set; }
        public bool HasMetadata => Torrent != null;
        public string MetadataPath { get; }
        /// <summary>Null for a magnet: metadata never arrives without a network.</summary>
        public Torrent? Torrent { get; }
        public MagnetLink MagnetLink { get; }
        public InfoHashes InfoHashes { get; }
        public string SavePath { get; }
        public IList<ITorrentManagerFile> Files { get; }
        public bool HashChecked { get; private set; }
        /// <summary>
        /// Always zero in this stub. MonoTorrent counts the pieces that failed their hash check
        /// while downloading.
        /// </summary>
        public int HashFails => 0;
        public ReadOnlyBitField Bitfield => _bitfield;
        public PeerCounts Peers { get; } = new();
        public ConnectionMonitor Monitor { get; } = new();
        public bool CanUseDht => _settings.AllowDht && _engine.Settings.EnableDht && Torrent?.IsPrivate != true;
        public bool CanUseLocalPeerDiscovery => _engine.Settings.AllowLocalPeerDiscovery && Torrent?.IsPrivate != true;
        public ITrackerManager TrackerManager { get; }
        public string? PartFilePath => HasMetadata && _engine.Settings.UsePartFile ? Path.Combine(SavePath, InfoHashes.V1OrV2.ToHex() + ".parts") : null;

        /// <summary>0–100 over all pieces; while hashing, the share of pieces checked so far.</summary>
        public double Progress => Torrent is null ? 0
            : State is TorrentState.Hashing or TorrentState.HashingPaused
                ? Torrent.PieceCount == 0 ? 100 : 100.0 * _checkedPieces / Torrent.PieceCount
                : _bitfield.PercentComplete;

        /// <summary>0–100 over the pieces of wanted files (priority other than DoNotDownload).</summary>
        public double PartialProgress
        {
            get
            {
                if (Torrent is null) return 0;
                var wanted = new bool[_bitfield.Length];
                foreach (ManagerFile file in Files)
                    if (file.Priority != Priority.DoNotDownload)
                        for (var i = file.Info.StartPiece; i <= file.Info.EndPiece; i++) wanted[i] = true;
                int total = 0, present = 0;
                for (var i = 0; i < wanted.Length; i++)
                    if (wanted[i]) { total++; if (_bitfield[i]) present++; }
                return total == 0 ? 100 : 100.0 * present / total;
            }
        }

        internal bool UsePartialFiles => _engine.Settings.UsePartialFiles;
        internal string DataRoot => Files.Count > 1 && _settings.CreateContainingDirectory ? Path.Combine(SavePath, Torrent!.Name) : SavePath;

        internal ReadOnlyBitField FileBitField(TorrentFileInfo file)
        {
            var bits = new BitField(file.EndPiece - file.StartPiece + 1);
            for (var i = 0; i < bits.Length; i++) bits[i] = _bitfield[file.StartPiece + i];
            return bits;
        }

        private void SetState(TorrentState state)
        {
            TorrentState old;
            lock (_gate)
            {
                old = State;
                if (old == state) return;
                State = state;
            }
            TorrentStateChanged?.Invoke(this, new TorrentStateChangedEventArgs(old, state));
        }

        private void SetRunningState() => SetState(PartialProgress >= 100 ? TorrentState.Seeding : TorrentState.Downloading);

        /// <summary>An unchecked torrent is hash-checked first, in the background.</summary>
        public Task StartAsync()
        {
            if (State is not (TorrentState.Stopped or TorrentState.Paused or TorrentState.HashingPaused or TorrentState.Error))
                return Task.CompletedTask;
            Error = null;
            if (Torrent is null)
                SetState(TorrentState.Metadata);
            else if (HashChecked)
                SetRunningState();
            else
                _ = CheckThenRunAsync();
            return Task.CompletedTask;
        }

        private async Task CheckThenRunAsync()
        {
            if (await CheckAsync() && State == TorrentState.Hashing)
                SetRunningState();
        }

        public Task PauseAsync()
        {
            if (State == TorrentState.Hashing)
            {
                CancelCheck();
                SetState(TorrentState.HashingPaused);
            }
            else if (State is TorrentState.Downloading or TorrentState.Seeding or TorrentState.Metadata)
                SetState(TorrentState.Paused);
            return Task.CompletedTask;
        }

        public async Task StopAsync()
        {
            if (State == TorrentState.Stopped) return;
            CancelCheck();
            SetState(TorrentState.Stopping);
            // The files are released once a running check has ended.
            try { await _check; }
            catch (Exception) { /* reported by the check itself */ }
            SetState(TorrentState.Stopped);
            _engine.SaveFastResume(this);
        }

        public async Task HashCheckAsync(bool autoStart)
        {
            if (Torrent is null) return;
            if (State is not (TorrentState.Stopped or TorrentState.Error))
                throw new InvalidOperationException("A hash check needs a stopped torrent.");
            Error = null;
            if (!await CheckAsync() || State != TorrentState.Hashing) return;
            _engine.SaveFastResume(this);
            if (autoStart) SetRunningState();
            else SetState(TorrentState.Stopped);
        }

        internal void CancelCheck() => _checking?.Cancel();

        /// <summary>True when the check ran to the end; a read error puts the torrent in Error.</summary>
        private async Task<bool> CheckAsync()
        {
            var cts = _checking = new CancellationTokenSource();
            HashChecked = false;
            _checkedPieces = 0;
            var bits = _bitfield = new BitField(Torrent!.PieceCount);
            SetState(TorrentState.Hashing);
            try
            {
                await (_check = Task.Run(() => Verify(bits, cts.Token), cts.Token));
                HashChecked = !cts.IsCancellationRequested;
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Error = new Error(Reason.ReadFailure, ex);
                SetState(TorrentState.Error);
            }
            return HashChecked;
        }

        /// <summary>Reads the files back to back and compares each piece with its SHA-1; missing or short files fail their pieces.</summary>
        private void Verify(BitField bits, CancellationToken token)
        {
            var torrent = Torrent!;
            var files = Files.Cast<ManagerFile>().ToList();
            var streams = new Dictionary<ManagerFile, FileStream?>();
            var buffer = new byte[torrent.PieceLength];
            using var sha1 = SHA1.Create();

            bool Read(ManagerFile file, long position, int offset, int count)
            {
                if (!streams.TryGetValue(file, out var stream))
                {
                    var path = new[] { file.DownloadCompleteFullPath, file.DownloadIncompleteFullPath }.FirstOrDefault(File.Exists);
                    streams[file] = stream = path is null ? null : new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                }
                if (stream is null || stream.Length < position + count) return false;
                stream.Position = position;
                for (int n; count > 0; offset += n, count -= n)
                    if ((n = stream.Read(buffer, offset, count)) == 0) return false;
                return true;
            }

            try
            {
                var first = 0;
                for (var piece = 0; piece < torrent.PieceCount; piece++)
                {
                    token.ThrowIfCancellationRequested();
                    var start = (long)piece * torrent.PieceLength;
                    var length = (int)Math.Min(torrent.PieceLength, torrent.Size - start);
                    for (; files[first].Info.Offset + files[first].Length <= start; first++)
                        if (streams.TryGetValue(files[first], out var done)) { done?.Dispose(); streams.Remove(files[first]); }

                    var present = true;
                    for (var i = first; present && i < files.Count && files[i].Info.Offset < start + length; i++)
                    {
                        var file = files[i];
                        if (file.Length == 0) continue;
                        var from = Math.Max(start, file.Info.Offset);
                        var count = (int)(Math.Min(start + length, file.Info.Offset + file.Length) - from);
                        present = Read(file, from - file.Info.Offset, (int)(from - start), count);
                    }
                    bits[piece] = present && sha1.ComputeHash(buffer, 0, length).AsSpan().SequenceEqual(torrent.PieceHashes.AsSpan(piece * 20, 20));
                    _checkedPieces = piece + 1;
                }
            }
            finally
            {
                foreach (var stream in streams.Values) stream?.Dispose();
            }
        }

        public Task SetFilePriorityAsync(ITorrentManagerFile file, Priority priority)
        {
            ((ManagerFile)file).Priority = priority;
            if (State is TorrentState.Downloading or TorrentState.Seeding)
                SetRunningState();
            return Task.CompletedTask;
        }

        public Task UpdateSettingsAsync(TorrentSettings settings)
        {
            _settings = settings;
            return Task.CompletedTask;
        }

        /// <summary>Takes the present pieces as checked, so no hash check follows.</summary>
        public Task LoadFastResumeAsync(FastResume data)
        {
            if (Torrent is null || !data.InfoHashes.Equals(InfoHashes)
                || data.Bitfield.Length != _bitfield.Length || data.UnhashedPieces.Length != _bitfield.Length)
                throw new ArgumentException("The fast resume data does not match this torrent.");
            for (var i = 0; i < _bitfield.Length; i++)
                _bitfield[i] = data.Bitfield[i] && !data.UnhashedPieces[i];
            HashChecked = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Always an empty list here, unlike MonoTorrent, which returns the torrent's connected
        /// peers.
        /// </summary>
        public Task<List<PeerId>> GetPeersAsync() => Task.FromResult(new List<PeerId>());

        /// <summary>No part file is written here, so nothing is packed.</summary>
        public Task<int> PackSkippedFilesAsync() => Task.FromResult(0);
    }

    internal sealed class ManagerFile(TorrentManager manager, TorrentFileInfo info) : ITorrentManagerFile
    {
        public TorrentFileInfo Info { get; } = info;
        public string Path => Info.Path;
        public long Length => Info.Length;
        public Priority Priority { get; set; } = Priority.Normal;
        public string DownloadCompleteFullPath => System.IO.Path.Combine(manager.DataRoot, Info.Path);
        public string DownloadIncompleteFullPath => manager.UsePartialFiles ? DownloadCompleteFullPath + ".!mt" : DownloadCompleteFullPath;
        public string FullPath => BitField.TrueCount == BitField.Length ? DownloadCompleteFullPath : DownloadIncompleteFullPath;
        public ReadOnlyBitField BitField => manager.FileBitField(Info);
    }
}
