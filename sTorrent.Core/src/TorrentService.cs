/*
 * Wraps a MonoTorrent client engine and keeps one TorrentItem per persisted TorrentRecord, so the
 * engine's managers and the saved list stay in step. StartAsync is the only way to build the
 * service: it resolves the listen port, creates the engine, restores saved torrents and runs the
 * queue once. UI actions change a record, save the store and then call EnforceQueueAsync, which
 * starts or stops engine managers to match queue limits and the current mode. Engine state-change
 * events are handed to Post so that follow-up work runs on the context captured at start-up. A
 * periodic TickAsync drives transfer accounting, seeding goals, schedules, speed limits,
 * auto-loading, retried moves, space and missing-file checks, scraping and saving. The flags
 * _ticking, _enforcing and _scraping make repeated calls return early while a pass is still
 * running.
 */
using System.Collections.Immutable;
using System.Net;
using System.Runtime.InteropServices;
using MonoTorrent;
using MonoTorrent.Client;
using MonoTorrent.Connections;
using MonoTorrent.Connections.Peer;
using MonoTorrent.PieceWriter;
using MonoTorrent.Trackers;

namespace sTorrent.Core;

/// <summary>
/// Sealed and built only through StartAsync, because the engine depends on the resolved port and on
/// settings that must be in place first.
/// </summary>
public sealed class TorrentService : IAsyncDisposable
{
    /// <summary>
    /// The persisted list of records; every add and every remove updates both this list and _items,
    /// so the two never disagree about which torrents exist.
    /// </summary>
    private readonly TorrentStore _store;
    /// <summary>
    /// Live items, in the order they were added or restored; queue order is kept separately in each
    /// record's QueueIndex.
    /// </summary>
    private readonly List<TorrentItem> _items = [];
    /// <summary>
    /// Captured in the constructor from the thread that calls StartAsync; Post falls back to the
    /// thread pool when it is null.
    /// </summary>
    private readonly SynchronizationContext? _sync;
    /// <summary>
    /// Stays null until StartAsync assigns it after the port is resolved; EnforceQueueAsync checks
    /// for null because it can be reached before that point.
    /// </summary>
    private ClientEngine _engine = null!;
    /// <summary>
    /// The configured port that the last resolution was made for, so ResolveListenPort does its
    /// work again only after the setting changes.
    /// </summary>
    private int _resolvedFor;
    /// <summary>
    /// Global limits in KB/s actually handed to the engine; UpdateEffectiveLimits derives them from
    /// settings, the schedule and the idle rule.
    /// </summary>
    private int _effectiveDownKBps;
    private int _effectiveUpKBps;
    /// <summary>
    /// Re-entrancy guards for TickAsync, EnforceQueueAsync and StartScrape; a call that finds its
    /// flag set returns without doing anything.
    /// </summary>
    private bool _ticking, _enforcing, _scraping;

    public AppSettings Settings { get; }
    public IReadOnlyList<TorrentItem> Items => _items;
    public ClientEngine Engine => _engine;
    public TransferHistory History { get; }
    public UsageStatistics Statistics { get; private set; } = new();
    /// <summary>
    /// Settable so the free-space source can be swapped out; a null result means unknown, and
    /// CheckDiskSpace then treats the space as enough.
    /// </summary>
    public Func<string, long?> FreeSpace { get; set; } = DiskSpace.FreeBytes;
    /// <summary>
    /// Assigned in StartAsync once the engine exists, because it reads the engine's pending write
    /// bytes.
    /// </summary>
    public DiskLoadMonitor DiskLoad { get; private set; } = null!;

    /// Raised on the UI thread when a torrent has finished downloading.
    public event Action<TorrentItem>? TorrentCompleted;

    /// Raised on the UI thread when torrents are added, removed or restored.
    public event Action? ItemsChanged;

    /// The port actually listened on: normally the configured one, but a random free
    /// port while the configured one is taken or reserved by Windows.
    public int ActivePort { get; private set; }

    /// <summary>
    /// Keeps the current port unless the configured value has changed. For example, if 6881 is
    /// configured but taken, a random port between 20000 and 60000 is used, and later calls with
    /// 6881 still configured keep that random port. A port equal to ActivePort is taken without a
    /// free-port test, so the service's own listener is not counted as a conflict.
    /// </summary>
    private void ResolveListenPort()
    {
        var wanted = Settings.ListenPort;
        // ActivePort 0 means nothing has been resolved yet, so the very first call always
        // continues past this point.
        if (ActivePort != 0 && wanted == _resolvedFor)
            return;

        _resolvedFor = wanted;
        if (wanted == ActivePort || PortPicker.IsFree(wanted))
            ActivePort = wanted;
        else
        {
            ActivePort = PortPicker.RandomFreePort(20000, 60000);
            Log.Warning(Translation.Format("Порт {0} занят или зарезервирован Windows — до перезапуска используется порт {1}. ", wanted, ActivePort) +
                        Translation.Translate("Чтобы порт был постоянным, выберите свободный: «Настройки → Соединение → Генерировать»."));
        }
    }

    /// <summary>
    /// Order matters here: the port is resolved before engine settings are built, the engine exists
    /// before torrents are restored, and statistics are bootstrapped only after the items are
    /// loaded.
    /// </summary>
    public static async Task<TorrentService> StartAsync(AppSettings settings)
    {
        AppPaths.EnsureCreated();

        // The random port is written back into the settings and saved, so it becomes the
        // configured port for this and later runs.
        if (settings.RandomPortOnStart)
        {
            settings.ListenPort = PortPicker.RandomFreePort(20000, 60000);
            settings.Save();
        }

        var store = TorrentStore.Load();

        var service = new TorrentService(settings, store);
        // BuildEngineSettings reads ActivePort and the effective limits, so these must be set
        // before it runs; UpdateEffectiveLimits has not run yet, so the plain settings seed the
        // limits.
        service.ResolveListenPort();
        service._effectiveDownKBps = settings.MaxDownloadKBps;
        service._effectiveUpKBps = settings.MaxUploadKBps;

        var factories = Factories.Default.WithPortForwarderCreator(() => new NamedPortForwarder());
        var engineSettings = service.BuildEngineSettings();
        // The engine is constructed on the thread pool so the calling context is not blocked while
        // it loads its caches.
        service._engine = await Task.Run(() => new ClientEngine(engineSettings, factories));
        service._engine.CriticalException += (_, e) => Log.Error(Translation.Translate("Критическая ошибка движка"), e.Exception);
        // The lambda reads service._engine on every sample rather than capturing a value, so the
        // monitor always sees the current engine's disk manager.
        service.DiskLoad = new DiskLoadMonitor(() => service._engine.DiskManager.PendingWriteBytes, true);

        await service.RestoreTorrentsAsync();
        // A null result from Load means nothing has been saved yet; totals are then seeded from
        // the restored items, for example two torrents with 3 GB and 1 GB downloaded start at 4
        // GB.
        service.Statistics = UsageStatistics.Load() ?? new UsageStatistics
        {
            // First start after the update — bootstrap from what the torrents already count.
            TotalDownloaded = service._items.Sum(i => i.Downloaded),
            TotalUploaded = service._items.Sum(i => i.Uploaded),
            TorrentsAdded = service._items.Count,
        };
        service.Statistics.StartSession(DateTime.Now);
        // Writes the freshly started session and the bootstrapped statistics at once, instead of
        // waiting for the first save in TickAsync.
        service.SaveHistory();

        // Restored records only hold the user's intent; this first queue pass is what actually
        // starts the torrents that may run.
        await service.EnforceQueueAsync();
        return service;
    }

    /// <summary>
    /// Fire-and-forget dispatcher for work triggered by engine events. The local function is async
    /// void because a SendOrPostCallback must return void, so every exception is caught and logged
    /// here instead of escaping onto the context.
    /// </summary>
    private void Post(Func<Task> action)
    {
        async void Execute(object? _)
        {
            try { await action(); }
            catch (Exception ex) { Log.Error(Translation.Translate("Ошибка фоновой операции"), ex); }
        }

        if (_sync != null)
            _sync.Post(Execute, null);
        else
            ThreadPool.QueueUserWorkItem(Execute);
    }

    /// <summary>
    /// Private so callers must go through StartAsync. It runs before that method's first await, so
    /// SynchronizationContext.Current is the caller's context.
    /// </summary>
    private TorrentService(AppSettings settings, TorrentStore store)
    {
        Settings = settings;
        _store = store;
        _sync = SynchronizationContext.Current;
        History = TransferHistory.Load();
    }

    // ------------------------------------------------------------------
    // Settings
    // ------------------------------------------------------------------

    private EngineSettings BuildEngineSettings()
    {
        // Maps AppSettings to engine settings. Rates are converted from KB/s to bytes with
        // negatives clamped to zero, so 0 stays unlimited. Both IPv4 and IPv6 listen on
        // ActivePort. Encryption Forced allows only the two RC4 variants, Disabled only plain
        // text, and any other value allows all three.
        var s = Settings;
        var settings = new EngineSettings
        {
            CacheDirectory = AppPaths.EngineCacheDirectory,
            AutoSaveLoadFastResume = true,
            AutoSaveLoadMagnetLinkMetadata = true,
            AutoSaveLoadDhtCache = true,
            AllowPortForwarding = s.UsePortForwarding,
            AllowLocalPeerDiscovery = s.EnableLocalPeerDiscovery,
            MaximumConnections = s.MaxConnections,
            MaximumDownloadRate = Math.Max(0, _effectiveDownKBps) * 1024,
            MaximumUploadRate = Math.Max(0, _effectiveUpKBps) * 1024,
            UsePartialFiles = s.UsePartialFileSuffix,
            UsePartFile = true,
            DiskCachePolicy = s.CacheReads ? CachePolicy.ReadsAndWrites : CachePolicy.WritesOnly,
            FileCreationOptions = s.PreallocateFiles ? FileCreationOptions.PreferPreallocation : FileCreationOptions.PreferSparse,

            ListenEndPoints = new Dictionary<string, IPEndPoint>
            {
                ["ipv4"] = new(IPAddress.Any, ActivePort),
                ["ipv6"] = new(IPAddress.IPv6Any, ActivePort),
            }.ToImmutableDictionary(),

            EnableDht = s.EnableDht,
            AllowedTransports = s.EnableUtp
                ? ImmutableCollectionsMarshal.AsImmutableArray([PeerTransport.Utp, PeerTransport.Tcp,])
                : ImmutableCollectionsMarshal.AsImmutableArray([PeerTransport.Tcp,]),
            AllowedEncryption = s.Encryption switch
            {
                EncryptionMode.Forced => ImmutableCollectionsMarshal.AsImmutableArray([EncryptionType.RC4Full, EncryptionType.RC4Header,]),
                EncryptionMode.Disabled => ImmutableCollectionsMarshal.AsImmutableArray([EncryptionType.PlainText,]),
                _ => ImmutableCollectionsMarshal.AsImmutableArray([EncryptionType.RC4Full, EncryptionType.RC4Header, EncryptionType.PlainText,]),
            },
        };

        // The explicit size is clamped to 1 to 2047 MB because the byte count is computed in int:
        // 2047 × 1024 × 1024 = 2146435072 fits, while 2048 would overflow. Without an override,
        // only cached reads get the automatic 64 MB; otherwise the engine's default is left as is.
        if (s.OverrideCacheSize)
            settings = settings with { DiskCacheBytes = Math.Clamp(s.CacheSizeMB, 1, 2047) * 1024 * 1024 };
        else if (s.CacheReads)
            settings = settings with { DiskCacheBytes = AutomaticReadCacheMB * 1024 * 1024 };

        return settings;
    }

    /// Disk cache size used when reads are cached and no size is set explicitly.
    public const int AutomaticReadCacheMB = 64;

    /// <summary>
    /// Per-torrent engine settings built from the record with global fallbacks; it is called again
    /// whenever a record, a setting or the seeding-goal state changes.
    /// </summary>
    private TorrentSettings BuildTorrentSettings(TorrentRecord r)
    {
        // After the seeding goal is reached, the after-goal limit caps upload: with a record limit
        // of 500 and an after-goal limit of 100 the result is 100, a record limit of 0 (unlimited)
        // also becomes 100, and a record limit of 50 stays 50.
        var upload = r.MaxUploadKBps;
        if (r.SeedGoalReached && Settings.LimitAfterGoal && Settings.AfterGoalUploadKBps > 0)
            upload = upload > 0 ? Math.Min(upload, Settings.AfterGoalUploadKBps) : Settings.AfterGoalUploadKBps;

        return new TorrentSettings
        {
            AllowDht = Settings.EnableDht && (r.AllowDht ?? true),
            AllowPeerExchange = r.AllowPeerExchange ?? Settings.EnablePeerExchange,
            MaximumConnections = r.MaxConnections > 0 ? r.MaxConnections : Settings.MaxConnectionsPerTorrent,
            MaximumDownloadRate = Math.Max(0, r.MaxDownloadKBps) * 1024,
            MaximumUploadRate = Math.Max(0, upload) * 1024,
            UploadSlots = Settings.UploadSlotsPerTorrent,
            AllowUpload = !r.NoUpload,
            CreateContainingDirectory = true,
        };
    }

    /// Pushes settings from the UI into the running engine and manager.
    public async Task ApplySettingsAsync()
    {
        // Settings are saved first, and the port is re-resolved before BuildEngineSettings because
        // the listen endpoints use ActivePort. force recomputes the limits even when they look
        // unchanged. Each manager then gets fresh torrent settings and the queue runs again, since
        // limits such as MaxActiveTorrents may have changed.
        Settings.Save();
        ResolveListenPort();
        UpdateEffectiveLimits(DateTime.Now, force: true);
        await _engine.UpdateSettingsAsync(BuildEngineSettings());
        foreach (var item in _items)
            await item.Manager.UpdateSettingsAsync(BuildTorrentSettings(item.Record));
        await EnforceQueueAsync();
    }

    /// Applies the global limits to a running engine — used by the tray menu.
    public async Task SetSpeedLimitsAsync(int downloadKBps, int uploadKBps)
    {
        // Changes only the global engine limits; per-torrent settings and the queue are left
        // alone, and the schedule or idle rule can still override the new values in
        // UpdateEffectiveLimits.
        Settings.MaxDownloadKBps = downloadKBps;
        Settings.MaxUploadKBps = uploadKBps;
        Settings.Save();
        UpdateEffectiveLimits(DateTime.Now, force: true);
        await _engine.UpdateSettingsAsync(BuildEngineSettings());
    }

    /// The dialog's edits replace what was stored: without that, unchecking one of a
    /// magnet's original trackers would add it again on the next start.
    public async Task ApplyPropertiesAsync(TorrentItem item, IReadOnlyList<string>? trackers = null)
    {
        // Torrent settings are pushed first so property edits take effect even when the trackers
        // are not touched (trackers == null).
        await item.Manager.UpdateSettingsAsync(BuildTorrentSettings(item.Record));

        if (trackers != null)
        {
            var original = OriginalTrackers(item);
            // The edited list is trimmed, blanks are dropped and duplicates removed. With original
            // trackers [a, b] and edited [b, c], AddedTrackers becomes [c] and RemovedTrackers
            // becomes [a].
            var edited = trackers.Select(t => t.Trim()).Where(t => t.Length > 0).Distinct().ToList();

            item.Record.AddedTrackers = edited.Except(original).ToList();
            item.Record.RemovedTrackers = original.Except(edited).ToList();
            await ApplyTrackersAsync(item);
        }

        SaveState();
        await EnforceQueueAsync();
    }

    /// Tracker URLs as the torrent defines them, before our edits apply.
    public static List<string> OriginalTrackers(TorrentItem item) =>
        (item.Manager.Torrent?.AnnounceUrls.SelectMany(t => t) ?? item.Manager.MagnetLink?.AnnounceUrls ?? [])
            .Distinct().ToList();

    /// <summary>
    /// The trackers after edits: the original ones minus the removed ones, plus the added ones,
    /// without duplicates.
    /// </summary>
    public static List<string> CurrentTrackers(TorrentItem item) =>
        OriginalTrackers(item).Except(item.Record.RemovedTrackers).Concat(item.Record.AddedTrackers).Distinct().ToList();

    /// <summary>
    /// Brings the live tracker manager in line with the record. Matching uses the exact string of
    /// each tracker's Uri.ToString() against the stored URLs. Added URLs that are not absolute URIs
    /// are skipped, and a failed add is logged so the other trackers still get processed.
    /// </summary>
    private async Task ApplyTrackersAsync(TorrentItem item)
    {
        var tm = item.Manager.TrackerManager;
        var present = tm.Tiers.SelectMany(t => t.Trackers).ToList();

        foreach (var removed in present.Where(t => item.Record.RemovedTrackers.Contains(t.Uri.ToString())))
            await tm.RemoveTrackerAsync(removed);

        // The snapshot is taken before the removals, so a URL that is both present and listed as
        // added is not added a second time.
        var presentUris = present.Select(t => t.Uri.ToString()).ToHashSet();
        foreach (var url in item.Record.AddedTrackers.Where(u => !presentUris.Contains(u)))
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) continue;
            try { await tm.AddTrackerAsync(uri); }
            catch (Exception ex) { Log.Warning(Translation.Format("Трекер {0} не добавлен: {1}", url, ex.Message)); }
        }
    }

    // ------------------------------------------------------------------
    // Adding torrents
    // ------------------------------------------------------------------

    public async Task<TorrentItem> AddTorrentFileAsync(string torrentPath, AddTorrentOptions options)
    {
        // The whole file is read up front; TorrentFiles.Load returns the parsed torrent and,
        // through its out parameter, the bytes that get stored as the internal copy.
        var bytes = await File.ReadAllBytesAsync(torrentPath);
        var torrent = TorrentFiles.Load(bytes, out var torrentBytes);

        var hash = HashOf(torrent.InfoHashes);
        // The duplicate check runs before anything is written, so re-adding a known torrent leaves
        // the torrents folder untouched.
        if (_engine.Contains(torrent.InfoHashes))
            throw new DuplicateTorrentException(torrent.Name);

        // Keep our own copy so the torrent survives the source file being moved or deleted.
        var fileName = $"{hash}.torrent";
        var copyPath = Path.Combine(AppPaths.TorrentFilesDirectory, fileName);
        // Skipping the write when the source already is the internal copy avoids writing a file
        // onto itself.
        if (!LabelPath.PathEquals(torrentPath, copyPath))
            await File.WriteAllBytesAsync(copyPath, torrentBytes);

        var record = CreateRecord(hash, torrent.Name, options);
        record.TorrentFile = fileName;
        // Indices outside the file list are ignored; the skipped files are keyed by relative path
        // so ApplyFilePrioritiesAsync can match them after any restart.
        foreach (var index in options.SkippedFiles)
            if (index >= 0 && index < torrent.Files.Count)
                record.FilePriorities[torrent.Files[index].Path] = Priority.DoNotDownload;
        StoreTorrentCopy(record, copyPath);

        // The engine gets the save path plus the torrent's own folder name when TorrentLayout
        // provides one; the record keeps the plain save path.
        var manager = await _engine.AddAsync(copyPath, EngineSavePath(record.SavePath, TorrentLayout.OwnFolderName(torrentBytes)), BuildTorrentSettings(record));
        // Marking every piece as downloaded, with a second all-clear bitfield of the same length,
        // lets the engine take the data as complete without hashing it first.
        if (options.DataVerified)
        {
            // Tell the engine all pieces are present so it does not hash-check.
            var pieces = manager.Torrent.PieceCount;
            await manager.LoadFastResumeAsync(new FastResume(manager.InfoHashes, new BitField(pieces).SetAll(true), new BitField(pieces)));
        }

        return await RegisterAsync(record, manager);
    }

    public async Task<TorrentItem> AddMagnetAsync(string magnetUri, AddTorrentOptions options)
    {
        // The magnet is added without its own folder, since there is no metadata yet;
        // OnStateChanged moves it once metadata arrives. The name falls back to the hash for the
        // duplicate error and to an empty string for the record.
        var magnet = MagnetLink.Parse(magnetUri.Trim());
        if (_engine.Contains(magnet.InfoHashes))
            throw new DuplicateTorrentException(magnet.Name ?? HashOf(magnet.InfoHashes));

        var record = CreateRecord(HashOf(magnet.InfoHashes), magnet.Name ?? "", options);
        record.MagnetUri = magnetUri.Trim();

        var manager = await _engine.AddAsync(magnet, record.SavePath, BuildTorrentSettings(record));
        return await RegisterAsync(record, manager);
    }

    public static async Task<string> DownloadTorrentFileAsync(Uri url)
    {
        // Writes to a uniquely named temp file and returns its path; the caller owns the file and
        // is expected to add it and clean it up.
        var temp = Path.Combine(Path.GetTempPath(), $"sTorrent-{Guid.NewGuid():N}.torrent");
        using var http = new HttpClient();
        var bytes = await http.GetByteArrayAsync(url);
        await File.WriteAllBytesAsync(temp, bytes);
        return temp;
    }

    /// Where a new torrent goes first: its label's folder for downloads (inside "complete"
    /// when downloads go straight there), unless the options name their own save path.
    private TorrentRecord CreateRecord(string hash, string name, AddTorrentOptions options)
    {
        // A path counts as label-managed only when it resolves to the label folder itself; a
        // custom SavePath elsewhere is never moved by label or completion rules.
        var label = LabelPath.Normalize(options.Label);
        var labelFolder = ResolveSavePath(label, options.UseLabelFolder);
        // An explicit save path is made absolute so later path comparisons and moves work on full
        // paths.
        var savePath = string.IsNullOrWhiteSpace(options.SavePath) ? labelFolder : Path.GetFullPath(options.SavePath);
        var labelManaged = LabelPath.PathEquals(savePath, labelFolder);
        RememberLabel(label);

        var record = new TorrentRecord
        {
            InfoHash = hash,
            Name = name,
            Label = label,
            Hidden = options.Hidden,
            SavePath = savePath,
            LabelManagedPath = labelManaged,
            InCompletedFolder = labelManaged && DownloadsStraightToCompleted,
            UseLabelFolder = labelManaged && options.UseLabelFolder != Settings.UseLabelFolders
                ? options.UseLabelFolder : null,
            AddedOn = DateTime.Now,
            Running = options.Start,
            QueueIndex = _items.Count == 0 ? 0 : _items.Max(i => i.Record.QueueIndex) + 1,
            AllowDht = Settings.EnableDhtForNewTorrents ? null : false,
        };
        return record;
    }

    /// <summary>
    /// Order matters: Attach wires up the events before the item is visible, priorities are applied
    /// before the queue may start it, and ItemsChanged fires last, once everything is in place.
    /// </summary>
    private async Task<TorrentItem> RegisterAsync(TorrentRecord record, TorrentManager manager)
    {
        var item = new TorrentItem(record, manager);
        Attach(item, manager);
        _items.Add(item);
        _store.Torrents.Add(record);
        Statistics.TorrentsAdded++;

        await ApplyFilePrioritiesAsync(item);
        Log.Info(Translation.Format("Добавлен «{0}» → {1}", item.Name, record.SavePath));
        SaveState();
        await EnforceQueueAsync();
        ItemsChanged?.Invoke();
        return item;
    }

    /// <summary>
    /// Called both for new items and after a move re-adds the torrent. Both handlers capture this
    /// particular manager, so handlers on a replaced manager keep firing; the state handler drops
    /// those events by comparing against item.Manager.
    /// </summary>
    private void Attach(TorrentItem item, TorrentManager manager)
    {
        if (item.Manager != manager)                    // a moved torrent gets a fresh manager
            item.ReplaceManager(manager);

        manager.PeerConnected += (_, e) => Statistics.OnPeerConnected(e.Direction);
        manager.TorrentStateChanged += (_, e) =>
        {
            if (item.Manager != manager) return;        // a stale manager after a move
            OnStateChanged(item, e);
        };
    }

    /// <summary>
    /// Runs for each engine state change. Work that touches files, moves or commands is queued
    /// through Post rather than done inline. Nearly every branch skips torrents that are moving,
    /// since a move itself stops and restarts the manager and would otherwise look like completion
    /// or an error.
    /// </summary>
    private void OnStateChanged(TorrentItem item, TorrentStateChangedEventArgs e)
    {
        if (e.NewState == TorrentState.Error && item.Manager.Error is { } error)
        {
            item.LastError = error.Exception.Message;
            Log.Error(Translation.Format("«{0}»: ошибка {1}", item.Name, error.Reason), error.Exception);
        }

        // CompletedOn is set only the first time seeding is reached, so OnCompletedAsync runs once
        // per completion; RecheckAsync clears CompletedOn to allow another one.
        if (e.NewState == TorrentState.Seeding && item.Record.CompletedOn == null && !item.IsMoving)
        {
            item.Record.CompletedOn = DateTime.Now;
            Log.Info(Translation.Format("«{0}» загружен", item.Name));
            Post(() => OnCompletedAsync(item));
        }

        // Remember which files the finished torrent holds, for the missing-files check.
        if (e.NewState == TorrentState.Seeding && !item.IsMoving)
            Post(() =>
            {
                RememberCompletedFiles(item);
                return Task.CompletedTask;
            });

        // An error may mean the files are gone or the disk is full.
        if (e.NewState == TorrentState.Error)
            Post(() =>
            {
                // Disk space is checked only when no files are missing, so one error produces a
                // single reason.
                if (!CheckMissingFiles(item))
                    CheckDiskSpace(item);
                return Task.CompletedTask;
            });

        // Leaving the Metadata state with metadata in hand means a magnet has just resolved: the
        // .torrent is saved, the torrent is stopped if it cannot fit, and it is moved into its own
        // folder when the layout calls for one.
        if (e.OldState == TorrentState.Metadata && item.Manager.HasMetadata)
            Post(async () =>
            {
                OnMetadataReceived(item);
                await StopIfNoSpaceAsync(item);
                // Magnets download into the save path; move to the torrent's own folder.
                if (TorrentLayout.OwnFolderName(TorrentFilePath(item.Record)) != null)
                    await MoveToAsync(item, item.SavePath, item.Record.LabelManagedPath);
            });

        if (!string.IsNullOrWhiteSpace(Settings.RunOnStateChange) && !item.IsMoving)
            Post(() =>
            {
                CommandRunner.Run(Settings.RunOnStateChange, CommandContextFor(item));
                return Task.CompletedTask;
            });
    }

    /// <summary>
    /// Copies the engine's metadata file into the torrents folder under the hash name and updates
    /// the record so later restores use the .torrent rather than the magnet. TorrentFile is set
    /// even when no copy exists; RestoreTorrentsAsync then falls back to the magnet link.
    /// </summary>
    private void OnMetadataReceived(TorrentItem item)
    {
        try
        {
            var fileName = item.InfoHash + ".torrent";
            var copyPath = Path.Combine(AppPaths.TorrentFilesDirectory, fileName);
            if (File.Exists(item.Manager.MetadataPath))
                File.Copy(item.Manager.MetadataPath, copyPath, overwrite: true);

            item.Record.TorrentFile = fileName;
            item.Record.Name = item.Manager.Torrent.Name;
            if (File.Exists(copyPath))
                StoreTorrentCopy(item.Record, copyPath);
            SaveState();
        }
        catch (IOException ex) { Log.Warning(Translation.Format("Не удалось сохранить метаданные «{0}»: {1}", item.Name, ex.Message)); }
    }

    /// <summary>
    /// Applies only the stored non-default priorities; files with no entry keep whatever the engine
    /// has. Nothing happens before metadata exists, because there are no files to match yet.
    /// </summary>
    private async Task ApplyFilePrioritiesAsync(TorrentItem item)
    {
        if (!item.Manager.HasMetadata || item.Record.FilePriorities.Count == 0)
            return;
        foreach (var file in item.Manager.Files)
            if (item.Record.FilePriorities.TryGetValue(file.Path, out var priority))
                await item.Manager.SetFilePriorityAsync(file, priority);
    }

    public Task SetFilePriorityAsync(TorrentItem item, ITorrentManagerFile file, Priority priority) =>
        SetFilePrioritiesAsync(item, [file], priority);

    /// One pass over a selection, saved once.
    public async Task SetFilePrioritiesAsync(TorrentItem item, IReadOnlyCollection<ITorrentManagerFile> files, Priority priority)
    {
        // Each file is updated in the engine and in the record, and the store is saved once at the
        // end. Normal is removed rather than stored, so FilePriorities holds only deviations.
        foreach (var file in files)
        {
            await item.Manager.SetFilePriorityAsync(file, priority);
            if (priority == Priority.Normal)
                item.Record.FilePriorities.Remove(file.Path); // Normal is the default
            else
                item.Record.FilePriorities[file.Path] = priority;
        }

        SaveState();
    }

    // ------------------------------------------------------------------
    // Controlling torrents
    // ------------------------------------------------------------------

    public async Task StartAsync(TorrentItem item)
    {
        // Records the intent to run and clears force-start. The engine is started directly only
        // from paused, hashing-paused or error states, which the queue does not resume on its own;
        // from Stopped, EnforceQueueAsync decides whether a queue slot is free.
        item.LastError = null;
        item.Record.Running = true;
        item.Record.ForceStart = false;
        if (item.Manager.State is TorrentState.Paused or TorrentState.HashingPaused or TorrentState.Error)
            await StartEngineAsync(item);
        SaveState();
        await EnforceQueueAsync();
    }

    /// <summary>
    /// Only sets the flags; the actual start comes from EnforceQueueAsync, where Force makes the
    /// planner run the torrent regardless of limits.
    /// </summary>
    public async Task ForceStartAsync(TorrentItem item)
    {
        item.LastError = null;
        item.Record.Running = true;
        item.Record.ForceStart = true;
        SaveState();
        await EnforceQueueAsync();
    }

    /// <summary>
    /// A temporary engine pause: Running is not changed and nothing is saved, so a restart resumes
    /// the torrent according to its record.
    /// </summary>
    public async Task PauseAsync(TorrentItem item)
    {
        if (item.Manager.State is TorrentState.Downloading or TorrentState.Seeding or TorrentState.Hashing
            or TorrentState.Metadata)
            await item.Manager.PauseAsync();
    }

    /// <summary>
    /// Clears the intent and the queued marker before stopping, so the following queue pass does
    /// not start the torrent again.
    /// </summary>
    public async Task StopAsync(TorrentItem item)
    {
        item.Record.Running = false;
        item.Record.ForceStart = false;
        item.IsQueued = false;
        if (item.Manager.State != TorrentState.Stopped)
            await item.Manager.StopAsync();
        SaveState();
        await EnforceQueueAsync();
    }

    /// Engine-only start for the queue — does not change the user's intent.
    private async Task StartEngineAsync(TorrentItem item)
    {
        // CheckMissingFiles and CheckDiskSpace also set or clear the item's MissingFiles and
        // NoSpace state, so this guard leaves the UI state current as a side effect.
        if (item.IsMoving || CheckMissingFiles(item) || CheckDiskSpace(item)) return;
        if (item.Manager.State is TorrentState.Stopped or TorrentState.Paused or TorrentState.HashingPaused or TorrentState.Error)
            await item.Manager.StartAsync();
    }

    public async Task RecheckAsync(TorrentItem item)
    {
        // A forced check on a torrent with missing files: if its folder is still offline nothing
        // changes; otherwise completion is forgotten so the missing parts are downloaded again and
        // the completion handler runs once more.
        if (item.MissingFiles != null)
        {
            if (CheckMissingFiles(item) && item.FolderUnavailable) return; // folder offline: still nothing here
            Log.Info(Translation.Format("«{0}»: проверка при пропавших файлах — недостающее будет скачано заново", item.Name));
            item.MissingFiles = null;
            item.FolderUnavailable = false;
            item.Record.CompletedOn = null;
            item.Record.CompletedFilesMap = null;
        }

        if (item.Manager.State != TorrentState.Stopped)
            await item.Manager.StopAsync();
        // The argument is false, so the engine is not asked to start after hashing; whether the
        // torrent runs is left to EnforceQueueAsync.
        await item.Manager.HashCheckAsync(false);
        // A finished torrent whose data the check found damaged forgets its completion the same
        // way, so it is downloaded and completed again.
        if (item.Manager.HashChecked && item.Record.CompletedOn != null && !item.IsComplete)
        {
            item.Record.CompletedOn = null;
            item.Record.CompletedFilesMap = null;
            SaveState();
        }

        await EnforceQueueAsync();
    }

    public async Task RemoveAsync(TorrentItem item)
    {
        // The manager is stopped before removal; CacheDataOnly removes only the engine's cached
        // data, so the downloaded files stay on disk.
        if (item.Manager.State != TorrentState.Stopped)
            await item.Manager.StopAsync();
        await _engine.RemoveAsync(item.Manager, RemoveMode.CacheDataOnly);

        _items.Remove(item);
        _store.Torrents.Remove(item.Record);
        // The transfer baseline is dropped as well, so TrackTransfers does not keep an entry for a
        // removed item; any stored user copy of the .torrent is left in place.
        _lastTotals.Remove(item);
        if (item.Record.TorrentFile is { } file)
            TryDelete(Path.Combine(AppPaths.TorrentFilesDirectory, file));

        Log.Info(Translation.Format("Удалён «{0}»", item.Name));
        SaveState();
        await EnforceQueueAsync();
        ItemsChanged?.Invoke();
    }

    /// Files and folders the torrent's data occupies.
    public static IReadOnlyList<string> GetDataPaths(TorrentItem item)
    {
        // Lists what a "delete with data" action would touch. A single-file torrent in its own
        // folder returns that folder; one placed directly in the save path returns both its
        // complete and incomplete file names; a multi-file torrent returns its name folder.
        // Without metadata the list is empty.
        var manager = item.Manager;
        if (!manager.HasMetadata)
            return [];

        if (manager.Files.Count == 1 && !LabelPath.PathEquals(manager.SavePath, item.SavePath)) // own folder
            return [manager.SavePath];
        if (manager.Files.Count == 1)
            return [manager.Files[0].FullPath, manager.Files[0].DownloadIncompleteFullPath];

        return [Path.Combine(manager.SavePath, manager.Torrent.Name)];
    }

    // ------------------------------------------------------------------
    // Persistence
    // ------------------------------------------------------------------

    private async Task RestoreTorrentsAsync()
    {
        // Re-adds every saved record to the engine. Each record is tried inside its own try block,
        // so one broken entry is logged and the rest still load. Records with neither a .torrent
        // nor a magnet link are skipped but stay in the store.
        foreach (var record in _store.Torrents.ToList())
        {
            try
            {
                var settings = BuildTorrentSettings(record);
                TorrentManager manager;

                var torrentPath = record.TorrentFile is { } file ? Path.Combine(AppPaths.TorrentFilesDirectory, file) : null;
                if (torrentPath != null && File.Exists(torrentPath))
                {
                    // For an own-folder layout, a file left directly in the save path is first
                    // moved inside; if that fails the engine is pointed at the old location so it
                    // finds the existing data instead of downloading again.
                    var own = TorrentLayout.OwnFolderName(torrentPath);
                    var savePath = EngineSavePath(record.SavePath, own);
                    if (own != null && !MoveIntoOwnFolder(record, torrentPath, savePath))
                        savePath = record.SavePath; // the data is still where it was left
                    manager = await _engine.AddAsync(torrentPath, savePath, settings);
                }
                else if (record.MagnetUri != null)
                {
                    manager = await _engine.AddAsync(MagnetLink.Parse(record.MagnetUri), record.SavePath, settings);
                }
                else
                {
                    Log.Warning(Translation.Format("«{0}»: нет ни .torrent, ни magnet-ссылки — пропущен", record.Name));
                    continue;
                }

                var item = new TorrentItem(record, manager);
                Attach(item, manager);
                _items.Add(item);
                // These follow-ups run in this order on every restore: priorities, then tracker
                // edits, then packing skipped files, which needs the final priorities and a
                // stopped manager.
                await ApplyFilePrioritiesAsync(item);
                await ApplyTrackersAsync(item);
                await PackSkippedFilesAsync(item);
                // Only finished torrents are checked for missing files and empty partial
                // leftovers; unfinished ones are expected to be incomplete on disk.
                if (record.CompletedOn != null)
                {
                    CheckMissingFiles(item);
                    RemoveEmptyPartialLeftoversInBackground(item);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Translation.Format("Не удалось восстановить «{0}»", record.Name), ex);
            }
        }

        // Existing saves have no queue order yet: 0 for all of them, which would put
        // every torrent into one "tie" group. Number them in their old list order.
        if (_items.Select(i => i.Record.QueueIndex).Distinct().Count() < _items.Count)
            RenumberQueue(_items.OrderBy(i => i.Record.QueueIndex).ThenBy(i => i.Record.AddedOn).ToList());

        Log.Info(Translation.Format("Загружено торрентов: {0}", _items.Count));
    }

    /// Transfer stats are tracked in memory per torrent and folded in before the list is saved.
    public void SaveState()
    {
        // Every save folds each item's in-memory transfer counters into its record first. Write
        // failures are logged rather than thrown, so callers in the middle of an operation carry
        // on.
        foreach (var item in _items)
            item.FlushTransferStats();

        try { _store.Save(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Error(Translation.Translate("Не удалось сохранить список торрентов"), ex);
        }
    }

    // ------------------------------------------------------------------
    // Shutdown
    // ------------------------------------------------------------------

    public async Task<ConnectionSnapshot> GetConnectionSnapshotAsync()
    {
        // Counts peers of active torrents only, splitting connected peers into uTP and TCP, and
        // adds known but unconnected peers as waiting. It iterates over a copy because the loop
        // awaits, and the list can change meanwhile.
        int utp = 0, tcp = 0, waiting = 0;
        foreach (var item in _items.ToList())
        {
            if (!item.IsActive) continue;
            waiting += item.Manager.Peers.Available;
            foreach (var peer in await item.Manager.GetPeersAsync())
                if (PeerDisplay.IsUtp(peer)) utp++; else tcp++;
        }

        var cm = _engine.ConnectionManager;
        return new ConnectionSnapshot(cm.OpenConnections, utp, tcp, cm.HalfOpenConnections, waiting);
    }

    /// <summary>
    /// State is saved before stopping so it survives a stop that hangs; the engine gets five
    /// seconds to stop all torrents, then state is saved again to pick up the final counters before
    /// the monitor and the engine are disposed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        SaveState();
        SaveHistory();
        try { await _engine.StopAllAsync(TimeSpan.FromSeconds(5)); }
        catch (Exception ex) { Log.Error(Translation.Translate("Ошибка при остановке торрентов"), ex); }
        SaveState();
        DiskLoad.Dispose();
        _engine.Dispose();
    }

    /// <summary>
    /// The v1 hash when present, else v2, as hex; used as the record key and as the internal
    /// .torrent file name.
    /// </summary>
    private static string HashOf(InfoHashes hashes) => hashes.V1OrV2.ToHex();

    /// Moves files marked "do not download" that are already on disk into the part
    /// file, once per torrent, while it is stopped and hash-checked.
    private async Task PackSkippedFilesAsync(TorrentItem item)
    {
        // Runs at most once per torrent: SkippedFilesPacked is set after a successful pass. It
        // needs metadata and a stopped manager; when nothing on disk needs packing, the flag is
        // simply set.
        var manager = item.Manager;
        if (item.Record.SkippedFilesPacked || !manager.HasMetadata || manager.State != TorrentState.Stopped) return;

        var pullBack = manager.Files.Any(f => f.Priority == Priority.DoNotDownload && f.Length > 0
            && (File.Exists(f.DownloadCompleteFullPath) || File.Exists(f.DownloadIncompleteFullPath)));
        // Returning without setting the flag means the packing is tried again at the next restore,
        // once a hash check has run.
        if (pullBack && !manager.HashChecked) return; // it cannot serve what it cannot verify

        try
        {
            if (pullBack)
            {
                var packed = await manager.PackSkippedFilesAsync();
                if (packed > 0) Log.Info(Translation.Format("«{0}»: файлы «Не загружать» ({1}) перенесены в файл частей", item.Name, packed));
            }
            item.Record.SkippedFilesPacked = true;
        }
        catch (Exception ex) { Log.Error(Translation.Format("«{0}»: не удалось перенести файлы «Не загружать» в файл частей", item.Name), ex); }
    }

    /// <summary>
    /// Only IOException is swallowed, so a file the engine still has open is kept and other
    /// exceptions reach the caller.
    /// </summary>
    private static void TryDelete(string path)
    {
        try { File.Delete(path); }
        catch (IOException) { /* the engine still holds it */ }
    }

    // ------------------------------------------------------------------
    // Labels and moving
    // ------------------------------------------------------------------

    private string DownloadBase => Settings.UseDownloadDirectory && !string.IsNullOrWhiteSpace(Settings.DownloadDirectory)
        ? Settings.DownloadDirectory
        : AppPaths.DefaultDownloadDirectory;

    /// Without a separate download folder, downloads go straight to the completed folder.
    private bool DownloadsStraightToCompleted => MoveCompletedConfigured && !Settings.UseDownloadDirectory;

    /// Where a torrent with this label and folder choice downloads: the completed path
    /// when downloads go straight there, otherwise the download root — with the label's
    /// folder only when finished torrents are not moved to "complete".
    public string ResolveSavePath(string label, bool? useLabel = null) =>
        DownloadsStraightToCompleted ? ResolveCompletedPath(label, useLabel)
            : LabelPath.Resolve(DownloadBase, MoveCompletedConfigured ? null : ((useLabel ?? Settings.UseLabelFolders) ? label : null));

    /// Where a label naturally settles after the torrent has finished.
    public string ResolveFinalPath(string label, bool? useLabel = null) =>
        MoveCompletedConfigured ? ResolveCompletedPath(label, useLabel) : ResolveSavePath(label, useLabel);

    /// <summary>
    /// Path rules: with a completed folder set and no separate download folder, downloads go
    /// straight to the completed root plus the label; with both set, downloads go to the download
    /// root with no label folder, and the label applies in "complete"; with no completed folder,
    /// downloads go to the download root plus the label when label folders are enabled.
    /// </summary>
    private bool MoveCompletedConfigured =>
        Settings.MoveCompleted && !string.IsNullOrWhiteSpace(Settings.MoveCompletedDirectory);

    /// <summary>
    /// The per-torrent choice wins when given; null falls back to the global UseLabelFolders
    /// setting.
    /// </summary>
    public string ResolveCompletedPath(string label, bool? useLabel = null) =>
        LabelPath.Resolve(Settings.MoveCompletedDirectory, (useLabel ?? Settings.UseLabelFolders) ? label : null);

    /// <summary>
    /// A torrent already in the completed folder resolves within "complete"; all others resolve to
    /// their download location, each with its own label-folder choice.
    /// </summary>
    public string ManagedPathFor(TorrentItem item, string label) =>
        item.Record.InCompletedFolder && MoveCompletedConfigured
            ? ResolveCompletedPath(label, item.Record.UseLabelFolder)
            : ResolveSavePath(label, item.Record.UseLabelFolder);

    /// Labels already used by a torrent plus those remembered from earlier sessions.
    public IReadOnlyList<string> AllLabels() =>
        Settings.Labels.Select(LabelPath.Normalize)
            .Concat(_items.Select(i => i.Label))
            .Where(l => l.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    public void RememberLabel(string label)
    {
        // Labels are normalized and compared case-insensitively, so "Movies" and "movies" are
        // stored once; settings are saved only when a label is actually added.
        label = LabelPath.Normalize(label);
        if (label.Length > 0 && !Settings.Labels.Contains(label, StringComparer.OrdinalIgnoreCase))
        {
            Settings.Labels.Add(label);
            Settings.Save();
        }
    }

    public async Task SetLabelAsync(TorrentItem item, string label)
    {
        label = LabelPath.Normalize(label);
        // The comparison is ordinal, so changing only the letter case still goes ahead and may
        // move the files.
        if (label == item.Record.Label)
            return;

        item.Record.Label = label;
        RememberLabel(label);
        Log.Info(Translation.Format("«{0}»: метка «{1}»", item.Name, label));

        if (Settings.MoveOnLabelChange && item.Record.LabelManagedPath)
        {
            var target = ManagedPathFor(item, label);
            // A move happens only when the setting is on, the path is label-managed and the target
            // differs. On failure the pending flag is saved before rethrowing, so the
            // minute-by-minute retry in TickAsync picks it up.
            if (!LabelPath.PathEquals(target, item.Record.SavePath))
            {
                try
                {
                    await MoveToAsync(item, target, labelManaged: true);
                    item.Record.LabelMovePending = false;
                }
                catch (Exception)
                {
                    // The move is retried later (see RetryCompletedMovesAsync).
                    item.Record.LabelMovePending = true;
                    Log.Info(Translation.Format("«{0}»: перенос в папку метки повторится через минуту", item.Name));
                    SaveState();
                    throw;
                }
            }
        }
        SaveState();
        ItemsChanged?.Invoke();
    }

    /// Moves the torrent's files to where its label belongs — to "complete" for a
    /// finished torrent when that is configured, to the download folder otherwise.
    public async Task MoveToLabelFolderAsync(TorrentItem item)
    {
        // A finished torrent goes to "complete" and is marked as being there; for others
        // inCompletedFolder stays null, so their current marker is kept. The pending flag is
        // cleared only if MoveToAsync returns without throwing.
        var completed = BelongsInCompletedFolder(item);
        var target = LabelFolderFor(item);
        await MoveToAsync(item, target, labelManaged: true, inCompletedFolder: completed ? true : null);
        if (completed)
            item.Record.CompletedMovePending = false;
    }

    /// <summary>
    /// Same target rule that MoveToLabelFolderAsync uses, exposed so callers can compare it with
    /// the current path first.
    /// </summary>
    public string LabelFolderFor(TorrentItem item) =>
        BelongsInCompletedFolder(item) ? ResolveCompletedPath(item.Label, item.Record.UseLabelFolder)
                                       : ManagedPathFor(item, item.Label);

    /// A finished torrent belongs in the completed folder when one is configured.
    private bool BelongsInCompletedFolder(TorrentItem item) =>
        item.Record.CompletedOn != null && MoveCompletedConfigured;

    /// Relocates the torrent. inCompletedFolder records where the torrent ended up;
    /// null leaves it unchanged.
    public async Task MoveToAsync(TorrentItem item, string newSavePath, bool labelManaged,
        bool? inCompletedFolder = null)
    {
        // Moving means stopping fully, moving files, removing the torrent from the engine and
        // adding it again with the new path, because the manager's save path is fixed. IsMoving is
        // set for the whole operation so the queue, state handlers and checks leave the item
        // alone. Errors are recorded in LastError and rethrown; the finally block always clears
        // IsMoving, restarts a torrent that was running and saves.
        newSavePath = Path.GetFullPath(newSavePath);
        var newEnginePath = EngineSavePath(newSavePath, TorrentLayout.OwnFolderName(TorrentFilePath(item.Record)));
        // When the engine path already matches, only the record flags change; no files are
        // touched.
        if (LabelPath.PathEquals(newEnginePath, item.Manager.SavePath))
        {
            item.Record.LabelManagedPath = labelManaged;
            if (inCompletedFolder is { } completed)
                item.Record.InCompletedFolder = completed;
            SaveState();
            return;
        }

        if (item.IsMoving)
            throw new InvalidOperationException(Translation.Translate("Торрент уже перемещается."));

        var oldSavePath = item.Manager.SavePath;
        // Errored torrents count as not running, so a move does not restart them.
        var wasRunning = item.Manager.State is not (TorrentState.Stopped or TorrentState.Error);

        item.IsMoving = true;
        item.LastError = null;
        try
        {
            // Files can only be moved once the engine has fully let go of them.
            await StopFullyAsync(item.Manager);
            await MoveFilesRetryingWhenBusyAsync(item.Manager.HasMetadata
                ? CollectFiles(item.Manager, newEnginePath) : []);
            // Stopped a second time in case the state changed during the file move, before the
            // manager is removed.
            await StopFullyAsync(item.Manager);

            // The torrent is re-added with the new save path.
            var old = item.Manager;
            // KeepAllData removes the manager but leaves the just-moved data in place for the new
            // manager to find.
            await RetryOnBusyFileAsync(() => _engine.RemoveAsync(old, RemoveMode.KeepAllData));

            var torrentFile = TorrentFilePath(item.Record);
            // The .torrent is preferred when it exists; otherwise the old manager's magnet link is
            // used.
            var manager = await RetryOnBusyFileAsync(() =>
                torrentFile != null && File.Exists(torrentFile)
                    ? _engine.AddAsync(torrentFile, newEnginePath, BuildTorrentSettings(item.Record))
                    : _engine.AddAsync(old.MagnetLink, newEnginePath, BuildTorrentSettings(item.Record)));

            Attach(item, manager);
            await ApplyFilePrioritiesAsync(item);
            await ApplyTrackersAsync(item);

            item.Record.SavePath = newSavePath;
            item.Record.LabelManagedPath = labelManaged;
            if (inCompletedFolder is { } completedNow)
                item.Record.InCompletedFolder = completedNow;
            Log.Info(Translation.Format("«{0}» перемещён: {1} → {2}", item.Name, oldSavePath, newEnginePath));

            // Re-check the space on the new disk.
            if (item.NoSpace != null)
            {
                item.IsMoving = false;
                CheckDiskSpace(item);
            }

            DeleteEmptyFolders(item, oldSavePath);
        }
        catch (Exception ex)
        {
            item.LastError = Translation.Translate("Ошибка перемещения: ") + ex.Message;
            Log.Error(Translation.Format("Не удалось переместить «{0}» в {1}", item.Name, newSavePath), ex);
            throw;
        }
        finally
        {
            item.IsMoving = false;
            if (wasRunning) await StartEngineAsync(item);
            SaveState();
        }
    }

    /// Stop is asynchronous: the torrent's files are released only when the engine
    /// has finished winding it down.
    private static async Task StopFullyAsync(TorrentManager manager)
    {
        // Waits up to 90 seconds for Stopped. While the state is Stopping it only polls every 100
        // ms; otherwise it calls StopAsync again, at most 50 times. Anything other than Stopped at
        // the end throws, so the caller does not move files still held by the engine.
        var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(90);
        var stops = 0;
        while (manager.State != TorrentState.Stopped && DateTime.UtcNow < deadline)
        {
            if (manager.State is TorrentState.Stopping)
            {
                await Task.Delay(100);
                continue;
            }

            if (++stops > 50)
                break;
            await RetryOnBusyFileAsync(manager.StopAsync);
        }

        if (manager.State != TorrentState.Stopped)
            throw new InvalidOperationException(Translation.Translate("Не удалось остановить торрент для переноса."));
    }

    /// The engine can hold a file for a moment: back off and retry.
    private static async Task<T> RetryOnBusyFileAsync<T>(Func<Task<T>> action)
    {
        // Retries only IOException, up to 20 attempts, logging only the first. The waits run 100,
        // 200, 300, 400 ms and then 500 ms, about 8.5 s over the 19 retries; the exception from
        // the 20th attempt is thrown to the caller.
        for (var attempt = 1;; attempt++)
        {
            try
            {
                return await action();
            }
            catch (IOException ex) when (attempt < 20)
            {
                if (attempt == 1)
                    Log.Warning(Translation.Translate("Файл движка занят, повторяю: ") + ex.Message);
                await Task.Delay(100 * Math.Min(attempt, 5));
            }
        }
    }

    /// <summary>
    /// Adapts a plain Task action to the generic retry by returning a dummy value.
    /// </summary>
    private static Task RetryOnBusyFileAsync(Func<Task> action) =>
        RetryOnBusyFileAsync(async () => { await action(); return true; });

    /// <summary>
    /// Retries the whole MoveFiles call, which has already rolled back its own partial work, but
    /// only for sharing or lock errors. The waits are 250, 500, 750 ms and then 1 s, about 17.5 s
    /// over 19 retries; other errors are thrown at once.
    /// </summary>
    private static async Task MoveFilesRetryingWhenBusyAsync(List<(string Source, string Destination)> files)
    {
        for (var attempt = 1;; attempt++)
        {
            try
            {
                await Task.Run(() => MoveFiles(files));
                break;
            }
            catch (IOException ex) when (IsFileBusy(ex) && attempt < 20)
            {
                if (attempt == 1)
                    Log.Warning(Translation.Translate("Файл занят другой программой, повторяю перенос: ") + ex.Message);
                await Task.Delay(250 * Math.Min(attempt, 4));
            }
        }
    }

    /// <summary>
    /// Compares the low 16 bits of HResult with 32 and 33, the Windows sharing-violation and
    /// lock-violation codes.
    /// </summary>
    private static bool IsFileBusy(IOException ex) => (ex.HResult & 0xFFFF) is 32 or 33;

    /// Removes the folders a move left empty: the torrent's own folder tree, then the
    /// old save path and its parents up to the download or completed root.
    private void DeleteEmptyFolders(TorrentItem item, string oldSavePath)
    {
        // First clears the torrent's own folder tree for multi-file torrents, then walks up from
        // the old path deleting empty folders. It stops at the first folder that is not empty or
        // not strictly inside a known root, so a root itself is never deleted. Failures are
        // logged, since the move itself has already succeeded.
        try
        {
            if (item.Manager.HasMetadata && item.Manager.Files.Count > 1)
                DeleteEmptyTree(Path.Combine(oldSavePath, item.Manager.Torrent!.Name));

            // The first root that strictly contains the old path is used; if none does, the old
            // path lies outside the managed folders and only the torrent's own tree is cleaned.
            var root = new[] { DownloadBase, Settings.DownloadDirectory, Settings.MoveCompletedDirectory }
                .Where(r => !string.IsNullOrWhiteSpace(r))
                .Select(r => Path.GetFullPath(r).TrimEnd(Path.DirectorySeparatorChar))
                .ToList()
                .FirstOrDefault(r => oldSavePath.StartsWith(r + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
            if (root == null) return;

            DirectoryInfo? dir = new DirectoryInfo(oldSavePath);
            while (dir != null && dir.FullName.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                   && dir.Exists && !dir.EnumerateFileSystemInfos().Any())
            {
                dir.Delete();
                dir = dir.Parent;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning(Translation.Format("Не удалось удалить пустую папку: {0}", ex.Message));
        }
    }

    /// <summary>
    /// Depth-first: subfolders are handled first, so a folder holding only empty subfolders becomes
    /// empty and is deleted too.
    /// </summary>
    private static void DeleteEmptyTree(string path)
    {
        if (!Directory.Exists(path)) return;
        foreach (var dir in Directory.GetDirectories(path))
            DeleteEmptyTree(dir);
        if (!Directory.EnumerateFileSystemEntries(path).Any())
            Directory.Delete(path);
    }

    /// The save path handed to the engine: the torrent's own folder inside the save
    /// path when it has one.
    private static string EngineSavePath(string savePath, string? ownFolder) =>
        ownFolder != null ? Path.Combine(savePath, ownFolder) : savePath;

    /// <summary>
    /// Null when the record has no .torrent, as with a magnet whose metadata has not arrived.
    /// </summary>
    private static string? TorrentFilePath(TorrentRecord r) =>
        r.TorrentFile is { } f ? Path.Combine(AppPaths.TorrentFilesDirectory, f) : null;

    /// A torrent that gets its own folder may still have its file directly in the save
    /// path; move it (and its partial file) in before adding the torrent.
    private bool MoveIntoOwnFolder(TorrentRecord record, string torrentPath, string enginePath)
    {
        // Looks only at the torrent's first file and its ".!mt" partial. Each one is moved from
        // the save path into the engine path only if it exists at the old place and not at the new
        // one. True means nothing failed, even when nothing needed moving.
        try
        {
            var torrent = TorrentFiles.Load(File.ReadAllBytes(torrentPath), out _);
            var relativePath = torrent.Files[0].Path;
            var moved = false;
            foreach (var suffix in (string[])["", ".!mt"])
            {
                var oldFile = Path.Combine(record.SavePath, relativePath + suffix);
                var newFile = Path.Combine(enginePath, relativePath + suffix);
                if (File.Exists(oldFile) && !File.Exists(newFile))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(newFile)!);
                    File.Move(oldFile, newFile);
                    moved = true;
                }
            }

            if (moved)
                Log.Info(Translation.Format("«{0}»: файл перенесён в папку торрента {1}", record.Name, enginePath));
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning(Translation.Format("«{0}»: не удалось перенести файл в папку торрента: {1}", record.Name, ex.Message));
            return false;
        }
    }

    /// <summary>
    /// Lists every existing data file, complete or incomplete, plus the part file, paired with a
    /// destination that keeps its place relative to the old save path. Distinct prevents the same
    /// path from being listed twice when the complete and incomplete names are the same.
    /// </summary>
    private static List<(string Source, string Destination)> CollectFiles(TorrentManager manager, string newSavePath)
    {
        var oldSavePath = manager.SavePath;
        var result = new List<(string, string)>();
        foreach (var file in manager.Files)
        {
            // Normal FullPath for downloaded ones, DownloadIncomplete* otherwise.
            foreach (var path in new[] { file.DownloadCompleteFullPath, file.DownloadIncompleteFullPath }.Distinct())
            {
                if (File.Exists(path))
                    result.Add((path, Path.Combine(newSavePath, Path.GetRelativePath(oldSavePath, path))));
            }
        }

        if (manager.PartFilePath is { } partFile && File.Exists(partFile))
            result.Add((partFile, Path.Combine(newSavePath, Path.GetRelativePath(oldSavePath, partFile))));

        return result;
    }

    /// <summary>
    /// All destinations are checked before anything moves, so an existing file aborts the move
    /// without overwriting. After a failed move, files already moved are moved back one by one;
    /// files that cannot be moved back are logged before the original exception is rethrown.
    /// </summary>
    private static void MoveFiles(List<(string Source, string Destination)> files)
    {
        var blocked = files.FirstOrDefault(f => File.Exists(f.Destination));
        if (blocked.Destination != null)
            throw new IOException(Translation.Format("В папке назначения уже есть файл «{0}».", blocked.Destination));

        var moved = new List<(string Source, string Destination)>();
        try
        {
            foreach (var (source, destination) in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                try
                {
                    File.Move(source, destination);
                }
                catch
                {
                    // A failed move across disks can leave a partial copy at the destination.
                    if (File.Exists(source) && File.Exists(destination))
                        try { File.Delete(destination); } catch (IOException) { }
                    throw;
                }
                moved.Add((source, destination));
            }
        }
        catch
        {
            foreach (var (source, destination) in moved)
                try { File.Move(destination, source); }
                catch (IOException ex) { Log.Error(Translation.Format("Не удалось вернуть «{0}» обратно", destination), ex); }
            throw;
        }
    }

    // ------------------------------------------------------------------
    // Post-download processing
    // ------------------------------------------------------------------

    private async Task OnCompletedAsync(TorrentItem item)
    {
        // Runs through Post after completion. An item removed in the meantime is skipped, so no
        // moves or commands run for a torrent that no longer exists.
        if (!_items.Contains(item)) return; // removed while the download was finishing

        // The move to "complete" runs before the .torrent handling and the command, so
        // RunOnComplete sees the final location.
        await MoveCompletedIfNeededAsync(item);
        MoveCompletedTorrentFile(item);
        SaveState();

        RemoveEmptyPartialLeftoversInBackground(item);
        ScheduleLeftoverCleanup(item);

        CommandRunner.Run(Settings.RunOnComplete, CommandContextFor(item));
        TorrentCompleted?.Invoke(item);
        ItemsChanged?.Invoke();
    }

    /// Moves a finished torrent to its label's folder in "complete" when that is
    /// configured; a failed move is retried later.
    public async Task MoveCompletedIfNeededAsync(TorrentItem item)
    {
        // Returns at once when "complete" is not configured or the torrent is already there. A
        // torrent with a user-chosen path is never moved, and its pending flag is cleared so it is
        // not retried.
        if (!MoveCompletedConfigured || item.Record.InCompletedFolder)
            return;
        if (!item.Record.LabelManagedPath)
        {
            item.Record.CompletedMovePending = false;
            return;
        }

        var destination = ResolveCompletedPath(item.Label, item.Record.UseLabelFolder);
        // Errors are logged and not rethrown; success is read back from InCompletedFolder, which
        // MoveToAsync sets only when the move finishes.
        try { await MoveToAsync(item, destination, labelManaged: true, inCompletedFolder: true); }
        catch (Exception ex) { Log.Error(Translation.Format("«{0}»: не удалось перенести в папку завершённых", item.Name), ex); }
        item.Record.CompletedMovePending = !item.Record.InCompletedFolder;
        if (item.Record.CompletedMovePending)
            Log.Info(Translation.Format("«{0}»: перенос в папку завершённых повторится через минуту", item.Name));
    }

    /// <summary>
    /// Called once a minute from TickAsync. It skips moving torrents and states the engine is busy
    /// with, and re-checks pending completed moves against the current settings, since turning the
    /// feature off should end the retries. It saves and raises ItemsChanged after each pending
    /// item.
    /// </summary>
    private async Task RetryCompletedMovesAsync()
    {
        foreach (var item in _items.ToList())
        {
            if ((!item.Record.CompletedMovePending && !item.Record.LabelMovePending) || item.IsMoving
                || item.State is TorrentState.Hashing or TorrentState.HashingPaused or TorrentState.Stopping or TorrentState.Metadata)
                continue;
            if (item.Record.CompletedMovePending)
            {
                if (!MoveCompletedConfigured || item.Record.InCompletedFolder)
                    item.Record.CompletedMovePending = false;
                else
                    await MoveCompletedIfNeededAsync(item);
            }
            if (item.Record.LabelMovePending)
                await RetryLabelMoveAsync(item);
            SaveState();
            ItemsChanged?.Invoke();
        }
    }

    /// Completes a label move that failed when the user requested it.
    private async Task RetryLabelMoveAsync(TorrentItem item)
    {
        // The pending flag is cleared without moving when label moves have been turned off, the
        // path is no longer label-managed, or the files are already at the target. A failed retry
        // keeps the flag for the next minute.
        var target = ManagedPathFor(item, item.Label);
        if (!Settings.MoveOnLabelChange || !item.Record.LabelManagedPath || LabelPath.PathEquals(target, item.Record.SavePath))
        {
            item.Record.LabelMovePending = false; // nothing left to do
            return;
        }
        try
        {
            await MoveToAsync(item, target, labelManaged: true);
            item.Record.LabelMovePending = false;
        }
        catch (Exception ex)
        {
            Log.Warning(Translation.Format("«{0}»: перенос в папку метки не удался: {1}", item.Name, ex.Message));
        }
    }

    /// Deletes empty `.!mt` files left beside finished files; real partial data
    /// remains untouched.
    public int RemoveEmptyPartialLeftovers(TorrentItem item)
    {
        // Synchronous variant that returns how many files were deleted; moving torrents and
        // torrents without metadata report 0.
        if (!item.IsMoving && item.Manager.HasMetadata)
            return RemoveLeftovers(item.Name, item.Manager.Files.Select(f => f.DownloadCompleteFullPath).ToList());
        return 0;
    }

    /// <summary>
    /// Runs only with the partial-file suffix enabled. The paths and the name are captured before
    /// Task.Run, so the background work does not read the manager.
    /// </summary>
    private void RemoveEmptyPartialLeftoversInBackground(TorrentItem item)
    {
        if (!Settings.UsePartialFileSuffix || item.IsMoving
            || item.Manager is not { HasMetadata: true } manager)
            return;
        var paths = manager.Files.Select(f => f.DownloadCompleteFullPath).ToList();
        var name = item.Name;
        Task.Run(() => RemoveLeftovers(name, paths));
    }

    /// <summary>
    /// A ".!mt" file is deleted only when it is empty and its complete counterpart exists; a
    /// non-empty partial or one without the finished file is kept. Per-file errors are ignored.
    /// </summary>
    private static int RemoveLeftovers(string torrentName, IReadOnlyList<string> completePaths)
    {
        var removed = 0;
        foreach (var path in completePaths)
        {
            var partial = path + ".!mt";
            try
            {
                var leftover = new FileInfo(partial);
                if (leftover.Exists && leftover.Length == 0 && File.Exists(path))
                {
                    leftover.Delete();
                    removed++;
                    Log.Info(Translation.Format("«{0}»: удалён пустой остаток «{1}»", torrentName, Path.GetFileName(partial)));
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                /* an empty leftover is harmless */
            }
        }
        return removed;
    }

    /// Looks for empty leftovers again 5 and 30 seconds after completion.
    private void ScheduleLeftoverCleanup(TorrentItem item)
    {
        // The delays run one after the other, so the checks happen about 5 s and 35 s after
        // completion. Each check is posted back and skipped if the item has been removed by then.
        async Task Cleanup()
        {
            foreach (var delay in (TimeSpan[])[TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(30)])
            {
                await Task.Delay(delay);
                Post(() =>
                {
                    if (_items.Contains(item))
                        RemoveEmptyPartialLeftoversInBackground(item);
                    return Task.CompletedTask;
                });
            }
        }

        Task.Run(() => Cleanup());
    }

    /// Keeps a copy of the .torrent when "Keep torrent files" is on.
    private void StoreTorrentCopy(TorrentRecord record, string sourcePath)
    {
        // Copies the .torrent into the user's folder under a name made from the torrent name, and
        // remembers the copy's path so MoveCompletedTorrentFile can move it later.
        if (!Settings.StoreTorrentFiles || string.IsNullOrWhiteSpace(Settings.StoreTorrentFilesDirectory))
            return;

        try
        {
            Directory.CreateDirectory(Settings.StoreTorrentFilesDirectory);
            var path = UniqueTorrentPath(Settings.StoreTorrentFilesDirectory, record.Name);
            File.Copy(sourcePath, path);
            record.StoredTorrentCopy = path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning(Translation.Format("Не удалось сохранить копию .torrent: {0}", ex.Message));
        }
    }

    /// At completion, when "Move completed .torrent" is on: the stored copy moves there
    /// (or a fresh one is put there); the internal copy stays for the engine.
    private void MoveCompletedTorrentFile(TorrentItem item)
    {
        // Moves the stored user copy if it exists; otherwise copies the internal one. Either way
        // the internal file stays for the engine, and StoredTorrentCopy then points at the new
        // location.
        if (!Settings.MoveCompletedTorrentFiles || string.IsNullOrWhiteSpace(Settings.MoveCompletedTorrentFilesDirectory))
            return;

        try
        {
            Directory.CreateDirectory(Settings.MoveCompletedTorrentFilesDirectory);
            var path = UniqueTorrentPath(Settings.MoveCompletedTorrentFilesDirectory, item.Name);

            if (item.Record.StoredTorrentCopy is { } stored && File.Exists(stored))
            {
                File.Move(stored, path);
            }
            else if (item.Record.TorrentFile is { } file
                     && File.Exists(Path.Combine(AppPaths.TorrentFilesDirectory, file)))
            {
                File.Copy(Path.Combine(AppPaths.TorrentFilesDirectory, file), path);
            }
            else
            {
                return;
            }

            item.Record.StoredTorrentCopy = path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning(Translation.Format("Не удалось перенести .torrent: {0}", ex.Message));
        }
    }

    /// <summary>
    /// Invalid file-name characters become '_' and an empty result becomes "torrent". Clashes get
    /// numbered: "a:b" gives "a_b.torrent", then "a_b (2).torrent", then "a_b (3).torrent".
    /// </summary>
    private static string UniqueTorrentPath(string directory, string name)
    {
        var safeName = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)).Trim();
        if (safeName.Length == 0) safeName = "torrent";

        var path = Path.Combine(directory, $"{safeName}.torrent");
        for (var suffix = 2; File.Exists(path); suffix++)
            path = Path.Combine(directory, $"{safeName} ({suffix}).torrent");
        return path;
    }

    // ------------------------------------------------------------------
    // Auto-load folder
    // ------------------------------------------------------------------

    /// ".torrent" files dropped into the watched folder get added and moved to a
    /// ".loaded"/".invalid" name (or deleted with "Delete loaded files").
    public async Task ScanAutoLoadFolderAsync()
    {
        // Each file is added and then deleted or renamed with a suffix; the renamed file no longer
        // ends in ".torrent", so the next scan skips it. A locked file is left as is and tried
        // again at the next scan. Duplicates count as loaded; any other failure marks the file
        // ".invalid".
        if (!Settings.AutoLoadTorrents || !Directory.Exists(Settings.AutoLoadDirectory))
            return;

        foreach (var path in Directory.EnumerateFiles(Settings.AutoLoadDirectory, "*.torrent").ToList())
        {
            var suffix = ".loaded";
            try
            {
                await AddTorrentFileAsync(path, new AddTorrentOptions { Start = !Settings.DontStartAutomatically });
            }
            catch (DuplicateTorrentException)
            {
                // Already added — just get it out of the watched folder below.
            }
            catch (IOException ex) when (IsLocked(ex))
            {
                continue;   // still being written — try again at the next scan
            }
            catch (Exception ex)
            {
                Log.Error(Translation.Format("Автозагрузка: не удалось добавить {0}", Path.GetFileName(path)), ex);
                suffix = ".invalid";
            }

            try
            {
                if (Settings.AutoLoadDelete && suffix == ".loaded")
                    File.Delete(path);
                else
                    File.Move(path, path + suffix, overwrite: true);
            }
            catch (IOException ex)
            {
                Log.Warning(Translation.Format("Автозагрузка: не удалось убрать {0}: {1}", Path.GetFileName(path), ex.Message));
            }
        }
    }

    /// <summary>
    /// Same sharing- and lock-violation test as IsFileBusy, used to tell a file still being written
    /// from a broken one.
    /// </summary>
    private static bool IsLocked(IOException ex) => (ex.HResult & 0xFFFF) is 32 or 33;

    /// Hidden torrents vanish from the list until "Show hidden" is on.
    public int SetHidden(IEnumerable<TorrentItem> items, bool hidden)
    {
        // Only items whose flag actually changes are touched; when none change, nothing is saved
        // or raised and 0 is returned.
        var targets = items.Where(i => i.Record.Hidden != hidden).ToList();
        if (targets.Count == 0) return 0;

        foreach (var item in targets)
            item.Record.Hidden = hidden;

        Log.Info(hidden ? Translation.Format("Скрыто загрузок: {0}", targets.Count)
            : Translation.Format("Возвращено из скрытых: {0}", targets.Count));
        SaveState();
        ItemsChanged?.Invoke();
        return targets.Count;
    }

    // ------------------------------------------------------------------
    // Missing files and available space before start
    // ------------------------------------------------------------------

    private void RememberCompletedFiles(TorrentItem item)
    {
        // Records which files were wanted at completion, so later checks do not expect files that
        // were skipped then.
        if (item.IsMoving || !item.Manager.HasMetadata)
            return;
        item.Record.CompletedFilesMap = BuildFilesMap(item);
    }

    /// One character per file: '0' for a file left out, '1' for the others.
    private static string BuildFilesMap(TorrentItem item) =>
        new(item.Manager.Files.Select(f => f.Priority == Priority.DoNotDownload ? '0' : '1').ToArray());

    /// A finished torrent whose files are gone from the disk is not started, so it
    /// does not download everything again. Files left out at completion don't count.
    private bool CheckMissingFiles(TorrentItem item)
    {
        // Returns true when a finished torrent must be held back because its data is gone.
        // Unfinished, moving or metadata-less torrents are never held back, and any earlier
        // missing state is cleared.
        if (item.IsMoving || item.Record.CompletedOn == null || !item.Manager.HasMetadata)
        {
            ClearMissingFiles(item);
            return false;
        }

        var files = item.Manager.Files;
        var map = item.Record.CompletedFilesMap;
        // The map is rebuilt when absent or when the file count no longer matches, so an older
        // save or a changed file list is re-based on the current priorities.
        if (map == null || map.Length != files.Count)
            item.Record.CompletedFilesMap = map = BuildFilesMap(item);

        var missing = new List<string>();
        for (var i = 0; i < files.Count; i++)
        {
            var file = files[i];
            // A file counts as missing only if it was wanted at completion, is still wanted now,
            // has non-zero length, and none of its three possible paths exists.
            if (map[i] == '1' && file.Priority != Priority.DoNotDownload && file.Length != 0
                && !File.Exists(file.FullPath) && !File.Exists(file.DownloadCompleteFullPath)
                && !File.Exists(file.DownloadIncompleteFullPath))
                missing.Add(file.Path);
        }

        if (missing.Count == 0)
        {
            ClearMissingFiles(item);
            return false;
        }

        // A missing save folder is reported as offline, so RecheckAsync can tell an unplugged
        // drive from deleted files.
        var offline = !Directory.Exists(item.Manager.SavePath);
        // The warning is logged only on the first detection; later checks just refresh the list.
        if (item.MissingFiles == null)
        {
            if (offline)
                Log.Warning(Translation.Format("«{0}»: папка с файлами недоступна ({1}) — торрент не запускается, проверка раз в минуту", item.Name, item.Manager.SavePath));
            else
                Log.Warning(Translation.Format("«{0}»: на диске нет файлов ({1}), например «{2}» — торрент не запускается, чтобы не качать заново. Скачать заново: «Проверить принудительно»", item.Name, missing.Count, missing[0]));
        }

        item.MissingFiles = missing;
        item.FolderUnavailable = offline;
        return true;
    }

    /// <summary>
    /// Logs only when state actually changes, so repeated checks on a healthy torrent stay quiet.
    /// </summary>
    private void ClearMissingFiles(TorrentItem item)
    {
        if (item.MissingFiles == null) return;
        item.MissingFiles = null;
        item.FolderUnavailable = false;
        Log.Info(Translation.Format("«{0}»: файлы снова на месте", item.Name));
    }

    /// Starts torrents again once their files are back and there is enough space.
    private async Task RecheckMissingFilesAsync()
    {
        // Only items held back by missing files or lack of space are re-checked. Once both checks
        // pass, a torrent the user wants running and that sits in Error is started directly, and
        // the queue pass at the end handles the rest.
        foreach (var item in _items.ToList())
        {
            if ((item.MissingFiles == null && item.NoSpace == null) || item.IsMoving) continue;
            if (!CheckMissingFiles(item) && !CheckDiskSpace(item))
            {
                if (item.Record.Running && item.Manager.State == TorrentState.Error)
                    await StartEngineAsync(item);
                ItemsChanged?.Invoke();
            }
        }

        await EnforceQueueAsync();
    }

    /// A torrent that needs more bytes than the disk has free is not started.
    private bool CheckDiskSpace(TorrentItem item)
    {
        // Returns true when the torrent needs more bytes than the disk has free. For example, 10
        // GB still to write with 4 GB free sets NoSpace to (10 GB, 4 GB). When the free space is
        // unknown (null), the torrent is allowed.
        if (item.IsMoving || !item.Manager.HasMetadata)
        {
            ClearNoSpace(item);
            return false;
        }

        var missing = DiskSpace.BytesToWrite(item.Manager.Files, item.Manager.HashChecked);
        if (missing <= 0 || FreeSpace(item.Manager.SavePath) is not { } free || missing <= free)
        {
            ClearNoSpace(item);
            return false;
        }

        if (item.NoSpace == null)
            Log.Warning(Translation.Format("«{0}»: недостаточно места на диске «{1}» (нужно {2}, свободно {3}) — торрент не запускается, проверка раз в минуту. Освободите место или перенесите торрент («Переместить в…»)",
                item.Name, Path.GetPathRoot(Path.GetFullPath(item.Manager.SavePath)), ByteSize.Format(missing), ByteSize.Format(free)));
        item.NoSpace = (missing, free);
        return true;
    }

    /// <summary>
    /// Logs only when NoSpace was actually set.
    /// </summary>
    private void ClearNoSpace(TorrentItem item)
    {
        if (item.NoSpace == null) return;
        item.NoSpace = null;
        Log.Info(Translation.Format("«{0}»: места на диске снова достаточно", item.Name));
    }

    /// Stops a torrent that turns out not to fit on the disk.
    private async Task StopIfNoSpaceAsync(TorrentItem item)
    {
        // Used right after metadata arrives, when the real size first becomes known; a stop
        // failure is logged and ItemsChanged is raised anyway.
        if (!CheckDiskSpace(item))
            return;

        if (item.Manager.State is not (TorrentState.Stopped or TorrentState.Stopping))
            try { await item.Manager.StopAsync(); }
            catch (Exception ex) { Log.Warning(Translation.Format("«{0}»: не удалось остановить: {1}", item.Name, ex.Message)); }
        ItemsChanged?.Invoke();
    }

    // ------------------------------------------------------------------
    // Scheduling, seeding goals, auto-load and housekeeping
    // ------------------------------------------------------------------

    private readonly Dictionary<TorrentItem, (long Down, long Up)> _lastTotals = [];
    /// <summary>
    /// MinValue makes a timer fire on the first tick; DateTime.Now delays the first save, move
    /// retry and missing-file check by a full minute after start-up.
    /// </summary>
    private DateTime _lastTick = DateTime.MinValue, _lastAutoLoad = DateTime.MinValue, _lastSave = DateTime.Now,
        _lastAvailability = DateTime.MinValue, _lastCompletedRetry = DateTime.Now, _lastScrape = DateTime.MinValue,
        _lastMissingCheck = DateTime.Now;
    /// <summary>
    /// When each torrent was last scraped; entries for removed torrents are pruned in StartScrape.
    /// </summary>
    private readonly Dictionary<TorrentItem, DateTime> _scrapedAt = new();
    private static readonly TimeSpan ScrapeInterval = TimeSpan.FromMinutes(30);

    /// <summary>
    /// The schedule mode from the last tick; ScheduleMode.Full when the scheduler is off.
    /// </summary>
    public ScheduleMode CurrentSchedule { get; private set; }
    public bool TransferCapExceeded { get; private set; }

    /// Both the schedule mode and the transfer cap end in "nothing moves" —
    /// one signal for the queue, the tray and the window title.
    public TransferMode CurrentMode =>
        TransferCapExceeded || CurrentSchedule == ScheduleMode.Stop ? TransferMode.Stopped
            : CurrentSchedule == ScheduleMode.SeedOnly ? TransferMode.SeedOnly : TransferMode.Normal;

    /// <summary>
    /// The limits currently given to the engine, which can differ from the settings under a
    /// schedule or the idle rule.
    /// </summary>
    public int EffectiveDownloadKBps => _effectiveDownKBps;
    public int EffectiveUploadKBps => _effectiveUpKBps;

    /// <summary>
    /// Driven from outside with the current time, for example by a timer. A call made while another
    /// one is running returns at once. The per-tick steps come first; the slower tasks use their
    /// own timestamps to run every 5 seconds or every minute.
    /// </summary>
    public async Task TickAsync(DateTime now)
    {
        if (_ticking) return;
        _ticking = true;
        try
        {
            var elapsed = _lastTick == DateTime.MinValue ? TimeSpan.Zero : now - _lastTick;
            // A negative step or one over a minute (clock change, sleep) counts as zero, so no
            // seeding or active time is credited for the gap.
            if (elapsed < TimeSpan.Zero || elapsed > TimeSpan.FromMinutes(1))
                elapsed = TimeSpan.Zero; // suspend/resume jump
            _lastTick = now;

            TrackTransfers(now, elapsed);
            await CheckSeedGoalsAsync();

            CurrentSchedule = Settings.SchedulerEnabled ? Scheduler.ModeAt(Settings.Schedule, now) : ScheduleMode.Full;

            var capExceeded = History.CapExceeded(Settings, now);
            if (capExceeded != TransferCapExceeded)
            {
                TransferCapExceeded = capExceeded;
                Log.Warning(capExceeded ? Translation.Translate("Достигнут предел передачи — передачи остановлены")
                    : Translation.Translate("Предел передачи снова не превышен"));
            }

            // The engine is updated only when the limits changed, avoiding a settings push every
            // tick.
            if (UpdateEffectiveLimits(now))
                await _engine.UpdateSettingsAsync(BuildEngineSettings());

            await EnforceQueueAsync();

            if (Settings.AutoLoadTorrents && now - _lastAutoLoad >= TimeSpan.FromSeconds(5))
            {
                _lastAutoLoad = now;
                await ScanAutoLoadFolderAsync();
            }

            if (now - _lastAvailability >= TimeSpan.FromSeconds(5))
            {
                _lastAvailability = now;
                await UpdateAvailabilityAsync();
            }

            // Moves that failed earlier are retried once a minute.
            if (now - _lastCompletedRetry >= TimeSpan.FromMinutes(1))
            {
                _lastCompletedRetry = now;
                await RetryCompletedMovesAsync();
            }

            // Torrents held back by missing files or lack of space are checked once a minute.
            if (now - _lastMissingCheck >= TimeSpan.FromMinutes(1))
            {
                _lastMissingCheck = now;
                await RecheckMissingFilesAsync();
            }

            if (Settings.EnableScrape && now - _lastScrape >= TimeSpan.FromMinutes(1))
            {
                _lastScrape = now;
                StartScrape(now);
            }

            if (now - _lastSave >= TimeSpan.FromMinutes(1))
            {
                _lastSave = now;
                SaveState();
                SaveHistory();
            }
        }
        finally
        {
            _ticking = false;
        }
    }

    /// Uploaded/downloaded deltas since the last tick go to both the history and
    /// the cumulative statistics.
    private void TrackTransfers(DateTime now, TimeSpan elapsed)
    {
        // Adds per-item deltas since the last tick to the history and statistics. An item's first
        // sighting only records a baseline, and negative deltas, such as counters restarting after
        // a re-add, count as 0. Elapsed time is truncated to whole seconds per item, so a 1.9 s
        // tick adds 1 s.
        long down = 0, up = 0;
        foreach (var item in _items)
        {
            var total = (item.Downloaded, item.Uploaded);
            if (_lastTotals.TryGetValue(item, out var last))
            {
                down += Math.Max(0, total.Downloaded - last.Down);
                up += Math.Max(0, total.Uploaded - last.Up);
            }
            _lastTotals[item] = total;

            // Seeding and active time are counted per tick.
            if (item.State == TorrentState.Seeding)
                item.Record.SeedingSeconds += (long)elapsed.TotalSeconds;

            if (item.State is TorrentState.Downloading or TorrentState.Seeding or TorrentState.Metadata)
                item.Record.ActiveSeconds += (long)elapsed.TotalSeconds;

            if (item.DownloadRate + item.UploadRate > 0)
                item.Record.LastActive = now;
        }

        History.Add(now, down, up);
        Statistics.AddTraffic(down, up, elapsed);
    }

    /// <summary>
    /// Scrapes trackers of torrents not scraped in the last 30 minutes. Items are marked before
    /// scraping, so a failing one also waits the full interval. The scrapes run one after another
    /// in the background, each limited to 30 s, and _scraping blocks overlapping runs until the
    /// finally block clears it.
    /// </summary>
    private void StartScrape(DateTime now)
    {
        if (_scraping) return;

        // Torrents removed since their last scrape.
        foreach (var gone in _scrapedAt.Keys.Where(i => !_items.Contains(i)).ToList())
            _scrapedAt.Remove(gone);

        var due = _items.Where(i => !i.IsMoving && (!_scrapedAt.TryGetValue(i, out var at) || now - at >= ScrapeInterval)).ToList();
        if (due.Count == 0) return;
        foreach (var item in due)
            _scrapedAt[item] = now;

        var managers = due.Select(i => i.Manager).ToList();
        _scraping = true;
        _ = Task.Run(async () =>
        {
            try
            {
                foreach (var manager in managers)
                {
                    try
                    {
                        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                        await manager.TrackerManager.ScrapeAsync(timeout.Token);
                    }
                    catch (Exception) { /* a failed scrape is tried again later */ }
                }
            }
            finally { _scraping = false; }
        });
    }

    /// A seeding torrent reaching its ratio or time goal either stops or has its
    /// upload throttled down to the "after goal" limit, per settings.
    private async Task CheckSeedGoalsAsync()
    {
        // Record goals below 0 fall back to the global ratio and time. Force-started, incomplete
        // or non-seeding torrents are skipped. A torrent that has already reached its goal is
        // looked at again only if StopAgainAfterGoal is set, so a torrent the user restarts can be
        // stopped once more.
        foreach (var item in _items.ToList())
        {
            var record = item.Record;
            if (record.ForceStart || !item.IsComplete || item.State != TorrentState.Seeding) continue;
            if (record.SeedGoalReached && !Settings.StopAgainAfterGoal) continue;

            var ratio = record.SeedRatioPercent >= 0 ? record.SeedRatioPercent : Settings.SeedRatioPercent;
            var minutes = record.SeedMinutes >= 0 ? record.SeedMinutes : Settings.SeedMinutes;
            if (!QueuePlanner.SeedGoalReached(item.Ratio, TimeSpan.FromSeconds(record.SeedingSeconds), ratio, minutes))
                continue;

            var firstTime = !record.SeedGoalReached;
            record.SeedGoalReached = true;

            // Without LimitAfterGoal the goal is only recorded, and saved the first time it is
            // reached.
            if (!Settings.LimitAfterGoal)
            {
                if (firstTime) SaveState();
                continue;
            }

            if (Settings.AfterGoalUploadKBps <= 0)
            {
                Log.Info(Translation.Format("«{0}»: цель раздачи достигнута — остановлен", item.Name));
                await StopAsync(item);      // stops and re-plans the queue
            }
            else
            {
                // Throttling is applied once; BuildTorrentSettings reads SeedGoalReached and
                // applies the after-goal cap.
                if (!firstTime) continue;
                Log.Info(Translation.Format("«{0}»: цель раздачи достигнута — отдача ограничена до {1} КБ/с", item.Name, Settings.AfterGoalUploadKBps));
                await item.Manager.UpdateSettingsAsync(BuildTorrentSettings(record));
            }

            SaveState();
        }
    }

    /// Works out the global limits from the settings, the schedule and the idle upload
    /// limit — returns false when nothing changed.
    private bool UpdateEffectiveLimits(DateTime now, bool force = false)
    {
        // Example: global limits of 1000/200, a Limited schedule of 300/50, and the idle limit of
        // 20 with nothing downloading give 300 down and 20 up. The result is stored and reported
        // as changed only when it differs or force is set.
        var down = Settings.MaxDownloadKBps;
        var up = Settings.MaxUploadKBps;

        if (Settings.SchedulerEnabled && Scheduler.ModeAt(Settings.Schedule, now) == ScheduleMode.Limited)
        {
            down = Settings.SchedulerDownloadKBps;
            up = Settings.SchedulerUploadKBps;
        }

        if (Settings.UseIdleUploadLimit && !_items.Any(i => i.State == TorrentState.Downloading))
            up = Settings.IdleUploadKBps;

        if (!force && down == _effectiveDownKBps && up == _effectiveUpKBps)
            return false;

        _effectiveDownKBps = down;
        _effectiveUpKBps = up;
        return true;
    }

    // ------------------------------------------------------------------
    // Queue
    // ------------------------------------------------------------------

    /// Starts and stops torrents so the running set matches the queue limits;
    /// calls made while it runs are ignored.
    public async Task EnforceQueueAsync()
    {
        // Builds a queue entry for every non-moving item and lets QueuePlanner choose the set to
        // run under the current mode. Items in hashing, metadata or stopping states are given to
        // the planner but never started or stopped here. A start or stop failure is stored on that
        // item and the loop carries on.
        if (_enforcing || _engine == null)
            return;

        _enforcing = true;
        try
        {
            var entries = _items.Where(i => !i.IsMoving).Select(i => new QueueEntry<TorrentItem>(
                i,
                Wanted: i.Record.Running && !i.NothingToDo,
                Force: i.Record.ForceStart,
                Complete: i.IsComplete,
                QueueIndex: i.Record.QueueIndex,
                Frozen: i.State is TorrentState.Hashing or TorrentState.Metadata or TorrentState.Stopping,
                Paused: i.State == TorrentState.Paused)).ToList();

            var run = QueuePlanner.PlanRunning(
                entries, new QueueLimits(Settings.MaxActiveTorrents, Settings.MaxActiveDownloads, Settings.PrioritizeSeeding),
                CurrentMode);

            foreach (var entry in entries.Where(e => !e.Frozen))
            {
                var item = entry.Item;
                var shouldRun = run.Contains(item);
                var engineRunning = item.State != TorrentState.Stopped;
                // Queued means wanted but not chosen by the planner; it is reset below when
                // missing files or space are the real reason.
                item.IsQueued = entry.Wanted && !shouldRun;

                try
                {
                    if (shouldRun && !engineRunning)
                    {
                        if (CheckMissingFiles(item) || CheckDiskSpace(item))
                        {
                            item.IsQueued = false; // held back by missing files or space, not the queue
                            continue;
                        }
                        Log.Info(Translation.Format("«{0}» запущен", item.Name));
                        await item.Manager.StartAsync();
                    }
                    else if (!shouldRun && engineRunning)
                    {
                        Log.Info(item.IsQueued ? Translation.Format("«{0}» остановлен: ждёт своей очереди", item.Name)
                            : Translation.Format("«{0}» остановлен", item.Name));
                        await item.Manager.StopAsync();
                    }
                }
                catch (Exception ex)
                {
                    item.LastError = ex.Message;
                    Log.Error(Translation.Format("«{0}»: не удалось {1}", item.Name, shouldRun ? Translation.Translate("запустить") : Translation.Translate("остановить")), ex);
                }
            }

            UpdateQueuePositions();
        }
        finally
        {
            _enforcing = false;
        }
    }

    /// Moves the selected torrents in the queue and re-numbers the whole queue.
    public async Task MoveInQueueAsync(IReadOnlyCollection<TorrentItem> selected, QueueMove move)
    {
        // The planner returns the full new order, which is then numbered 0..n-1; positions are
        // refreshed before the queue pass so it sees the new order.
        var order = QueuePlanner.Move(_items, selected, move);
        RenumberQueue(order);
        UpdateQueuePositions();
        await EnforceQueueAsync();
        SaveState();
    }

    /// <summary>
    /// Gives contiguous indices in list order, removing gaps and ties.
    /// </summary>
    private static void RenumberQueue(List<TorrentItem> order)
    {
        for (var i = 0; i < order.Count; i++)
            order[i].Record.QueueIndex = i;
    }

    /// <summary>
    /// Sets Availability to the lowest piece count among peers, plus the share of pieces above that
    /// minimum. With counts [2, 3, 2, 5] the minimum is 2 and two of four pieces are above it,
    /// giving 2.5. A manager stopped meanwhile is skipped.
    /// </summary>
    private async Task UpdateAvailabilityAsync()
    {
        foreach (var item in _items.Where(i => i.HasMetadata && i.IsActive).ToList())
        {
            try
            {
                var peers = await item.Manager.GetPeersAsync();
                var pieceCount = item.Manager.Torrent!.PieceCount;
                var counts = new int[pieceCount];
                foreach (var peer in peers)
                {
                    var bitfield = peer.BitField;
                    for (var i = 0; i < pieceCount && i < bitfield.Length; i++)
                        if (bitfield[i]) counts[i]++;
                }
                var min = pieceCount == 0 ? 0 : counts.Min();
                item.Availability = pieceCount == 0 ? 0
                    : min + counts.Count(c => c > min) / (double)pieceCount;
            }
            catch (InvalidOperationException) { /* manager stopped meanwhile */ }
        }
    }

    /// <summary>
    /// Finished torrents get 0; unfinished ones are numbered 1, 2, 3… in QueueIndex order.
    /// </summary>
    private void UpdateQueuePositions()
    {
        var position = 0;
        foreach (var item in _items.OrderBy(i => i.Record.QueueIndex))
            item.QueuePosition = item.IsComplete ? 0 : ++position;
    }

    /// Prunes and saves the transfer history and the usage statistics.
    public void SaveHistory()
    {
        // Old history is pruned before saving; write errors are logged so a shutdown or tick
        // continues.
        try
        {
            History.Prune(DateTime.Now);
            History.Save();
            Statistics.Save();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning(Translation.Translate("Не удалось сохранить статистику трафика: ") + ex.Message);
        }
    }

    // ------------------------------------------------------------------
    // Commands
    // ------------------------------------------------------------------

    private CommandContext CommandContextFor(TorrentItem item)
    {
        // Collects the values passed to external commands: the single file path or an empty
        // string, the data folder, the first active tracker and the hash in upper case.
        var m = item.Manager;
        var single = m.HasMetadata && m.Files.Count == 1 ? m.Files[0].FullPath : "";
        var folder = m.HasMetadata && m.Files.Count > 1 ? Path.Combine(m.SavePath, m.Torrent!.Name) : m.SavePath;
        var tracker = m.TrackerManager.Tiers.Select(t => t.ActiveTracker?.Uri.ToString()).FirstOrDefault(u => u != null) ?? "";

        // The state starts at 0x80 and gains one bit per condition; a paused, hash-checked torrent
        // gives 0x80 | 0x08 | 0x20 = 0xA8.
        var state = 0x80;
        if (item.State is TorrentState.Downloading or TorrentState.Seeding or TorrentState.Metadata) state |= 0x01;
        if (item.State is TorrentState.Hashing or TorrentState.HashingPaused) state |= 0x02;
        if (m.HashChecked) state |= 0x08;
        if (item.State == TorrentState.Error) state |= 0x10;
        if (item.State == TorrentState.Paused) state |= 0x20;
        if (item.IsQueued) state |= 0x40;

        return new CommandContext(single, folder, item.Name, state, item.Label, tracker, item.StatusText, item.InfoHash.ToUpperInvariant());
    }
}
