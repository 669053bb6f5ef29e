using MonoTorrent;
using MonoTorrent.Client;
using MonoTorrent.Trackers;

namespace sTorrent.Core;

/// <summary>
/// Представление торрента в списке: связывает запись в хранилище и активный менеджер.
/// </summary>
public sealed class TorrentItem
{
    /// <summary>Запись в хранилище: стартовые счётчики, метка, скрытие.</summary>
    public TorrentRecord Record { get; }

    /// <summary>Менеджер загрузки. null, пока торрент только встаёт на учёт.</summary>
    public TorrentManager? Manager { get; private set; }

    /// <summary>Переносится в другую папку — ни переход, ни удаление данных недоступны</summary>
    public bool IsMoving { get; internal set; }

    /// <summary>Готово, а раздача отключена — делать нечего.</summary>
    public bool NothingToDo => Record.NoUpload && IsComplete;

    /// <summary>Файлы торрента, которых нет на диске (файлы удалены)</summary>
    public IReadOnlyList<string>? MissingFiles { get; internal set; }

    /// <summary>Папка с файлами недоступна — ни проверка, ни удаление данных невозможны</summary>
    public bool FolderUnavailable { get; internal set; }

    /// <summary>
    /// На диске не хватает места: нужно байт, свободно байт
    /// (<see cref="StatusText"/>).
    /// </summary>
    public (long Need, long Available)? NoSpace { get; internal set; }

    /// <summary>Последняя ошибка менеджера (<see cref="StatusText"/> показывает её в состоянии Error)</summary>
    public string? LastError { get; internal set; }

    /// <summary>Ждёт свободного слота в очереди.</summary>
    public bool IsQueued { get; internal set; }

    /// <summary>Позиция в очереди (1 — первый); только у ждущих запуска.</summary>
    public int QueuePosition { get; internal set; }

    /// <summary>
    /// Загружено: выбранное минус оставшееся.
    /// </summary>
    public long DoneBytes => Math.Max(0, SelectedSize - Remaining);

    /// <summary>Текущий трекер: адрес и состояние для вкладки «Трекеры»</summary>
    public (string Url, string Status) ActiveTracker
    {
        get
        {
            // Trackers from all tiers are pooled, so the choice below follows tracker state rather
            // than tier order.
            var all = Manager!.TrackerManager.Tiers.SelectMany(t => t.Trackers).ToList();
            // Preference runs Ok, then Updating, then any tracker already contacted, then the
            // first one listed. A working backup therefore wins over a failing primary.
            var t = all.FirstOrDefault(x => x.Status == TrackerState.Ok)
                     ?? all.FirstOrDefault(x => x.Status == TrackerState.Updating)
                     ?? all.FirstOrDefault(x => x.Status != TrackerState.NotYetContacted)
                     ?? all.FirstOrDefault();
            // With no trackers at all, both the address and the status are empty strings.
            if (t is null)
                return ("", "");
            // NotYetContacted and any other state show the address with an empty status.
            string status = t.Status switch
            {
                TrackerState.Ok =>
                    string.IsNullOrEmpty(t.WarningMessage) ? Translation.Translate("Работает") : Translation.Translate("Предупреждение: ") + t.WarningMessage,
                TrackerState.Updating => Translation.Translate("Подключение…"),
                TrackerState.Offline => Translation.Translate("Недоступен"),
                TrackerState.Error => Translation.Translate("Ошибка: ") + t.FailureMessage,
                _ => "",
            };
            return (t.Uri.ToString(), status);
        }
    }

    /// <summary>Whether <see cref="StatusText"/> reports an error.</summary>
    public bool IsError => !IsMoving && (MissingFiles != null || NoSpace != null || State == TorrentState.Error);

    /// <summary>Человеческое состояние вместо сырого <see cref="State"/>.</summary>
    public string StatusText
    {
        get
        {
            // Состояние самого торрента, а не менеджера
            if (IsMoving)
                return Translation.Translate("Перемещение…");
            // Moving, missing files and lack of space are states of the item, not of the manager.
            // They are checked in this order and each one hides the manager state.
            if (MissingFiles is { } missing)
                return FolderUnavailable
                    ? Translation.Translate("Ошибка: папка с файлами недоступна")
                    : Translation.Format("Ошибка: файлы удалены с диска ({0})", missing.Count);
            if (NoSpace is (long need, long free))
                return Translation.Format("Ошибка: недостаточно места на диске (нужно {0}, свободно {1})",
                            ByteSize.Format(need), ByteSize.Format(free));

            // The "[П] " prefix marks a forced start. Only Downloading, Seeding and Metadata carry
            // it.
            string force = Record.ForceStart ? Translation.Translate("[П] ") : "";
            return State switch
            {
                TorrentState.Downloading => force + Translation.Translate("Загрузка"),
                TorrentState.Seeding => force + Translation.Translate("Раздача"),
                TorrentState.Stopped when IsQueued =>
                    IsComplete ? Translation.Translate("В очереди на раздачу") : Translation.Translate("В очереди"),
                TorrentState.Stopped => IsComplete ? Translation.Translate("Завершён") : Translation.Translate("Остановлен"),
                TorrentState.Paused => Translation.Translate("Пауза"),
                TorrentState.Starting => Translation.Translate("Запуск…"),
                TorrentState.Stopping => Translation.Translate("Остановка…"),
                TorrentState.Hashing => Translation.Format("Проверка {0:0.0}%", Manager!.Progress),
                TorrentState.HashingPaused => Translation.Translate("Проверка (пауза)"),
                TorrentState.Metadata => force + Translation.Translate("Получение метаданных…"),
                TorrentState.FetchingHashes => Translation.Translate("Получение хешей…"),
                TorrentState.Error => Translation.Translate("Ошибка: ") + (LastError ?? Translation.Translate("неизвестная")),
                _ => State.ToString(),
            };
        }
    }

    /// <summary>
    /// Manager is set from construction on and ReplaceManager only ever swaps in another one. The
    /// "!" uses throughout this class rely on that.
    /// </summary>
    internal TorrentItem(TorrentRecord record, TorrentManager manager)
    {
        Record = record;
        Manager = manager;
        InitTransferStats();
    }

    public string InfoHash => Record.InfoHash;

    /// <summary>Уже известно: из метаданных или, для магнет-ссылки, из названия</summary>
    public string Name => Manager!.Torrent?.Name
                          ?? (string.IsNullOrEmpty(Record.Name) ? Manager.MagnetLink?.Name : Record.Name)
                          ?? Record.InfoHash;

    public string Label => Record.Label;
    public bool Hidden => Record.Hidden;

    /// <summary>
    /// Папка торрента: своя, если задана в записи; иначе — как у движка
    /// (<see cref="TorrentManager.SavePath"/>).
    /// </summary>
    public string SavePath => Record.SavePath.Length > 0
        ? Record.SavePath
        : Manager!.SavePath;

    public TorrentState State => Manager!.State;
    public bool HasMetadata => Manager!.HasMetadata;

    /// <summary>Размер всех файлов (без учёта выбора файлов)</summary>
    public long TotalSize => Manager!.Torrent?.Size ?? Manager.MagnetLink?.Size ?? 0;

    /// <summary>Размер выбранных файлов — шкала «что скачаем»</summary>
    public long SelectedSize => Manager!.HasMetadata
        ? Manager.Files.Where(f => f.Priority != Priority.DoNotDownload).Sum(f => f.Length)
        : TotalSize;

    /// <summary>0..100 — доля выбранного: добавил половину — сразу 50%</summary>
    public double Progress => Manager!.PartialProgress;

    /// <summary>Хеши проверены и всё что нужно (выбранное!) загружено</summary>
    public bool IsComplete => Manager!.HasMetadata && Manager.PartialProgress >= 100.0;

    public long DownloadRate => Manager!.Monitor.DownloadRate;
    public long UploadRate => Manager!.Monitor.UploadRate;

    // Байты за работу движка копятся выше «базы», добытой в прежних: счётчик между
    // запусками сохраняется (Record.Downloaded/Uploaded) и не обнуляется.

    private long _baseDownloaded, _baseUploaded;
    /// <summary>
    /// These hold the last monitor readings and exist only to spot a counter that dropped back.
    /// </summary>
    private long _lastMonitorDownloaded, _lastMonitorUploaded;

    public long Downloaded
    {
        get
        {
            // Example: base 1000 and a last reading of 500, then a new monitor reads 20. The base
            // becomes 1500 and the result is 1520.
            long current = Manager!.Monitor.DataBytesReceived;

            // Счётчик монитора обнулился (новый монитор при замене менеджера) —
            // копим прежний прогресс в базу сессий
            if (current < _lastMonitorDownloaded) _baseDownloaded += _lastMonitorDownloaded;
            _lastMonitorDownloaded = current;

            return _baseDownloaded + current;
        }
    }
    public long Uploaded
    {
        get
        {
            long current = Manager!.Monitor.DataBytesSent;
            // Same reset handling as Downloaded, applied to sent bytes.
            if (current < _lastMonitorUploaded) _baseUploaded += _lastMonitorUploaded;
            _lastMonitorUploaded = current;
            return _baseUploaded + current;
        }
    }

    /// <summary>
    /// The cast truncates toward zero. Example: 1000 selected bytes at 37.5% leaves 625.
    /// </summary>
    public long Remaining => (long)(SelectedSize * (1 - Progress / 100.0));

    /// <summary>Отдано / загружено; 0, если ничего не загружено</summary>
    public double Ratio
    {
        get
        {
            // У готового торрента загружено может записаться не всё — размер задачи
            // всё равно честный: остальное мы и не качали, потому что уже было
            long downloaded = Math.Max(Downloaded, IsComplete ? SelectedSize : 0);
            // Example: 3 GiB uploaded on a complete 2 GiB selection, of which only 0.5 GiB was
            // downloaded. The divisor is 2 GiB, so the ratio is 1.5.
            return downloaded == 0 ? 0.0 : (double)Uploaded / downloaded;
        }
    }

    /// <summary>Оставшееся время; null пока скорость неизвестна</summary>
    public TimeSpan? Eta => IsComplete
        ? TimeSpan.Zero
        : DownloadRate <= 0 || State != TorrentState.Downloading
            ? null
            : TimeSpan.FromSeconds(Remaining / (double)DownloadRate);

    /// <summary>
    /// In these states the peer counts read zero, whatever the peer list still holds. IsActive is
    /// the exact opposite of this set.
    /// </summary>
    private bool HasNoConnections => State is TorrentState.Stopped or TorrentState.Stopping or TorrentState.Error;

    /// <summary>Подключено сидов/ликов</summary>
    public int ConnectedSeeds => HasNoConnections ? 0 : Manager!.Peers.Seeds;
    public int ConnectedLeechers => HasNoConnections ? 0 : Manager!.Peers.Leechs;

    /// <summary>Размер роя: максимум по ответам трекеров; -1 если ни один ещё не ответил</summary>
    public (int Seeds, int Leechers) SwarmSize
    {
        get
        {
            // Starting at -1 marks "no reply yet". Any scrape reporting 0 lifts the value to 0.
            // Trackers are combined by maximum, not by sum.
            int seeds = -1, leechers = -1;
            foreach (var tier in Manager!.TrackerManager.Tiers)
                foreach (var si in tier.ScrapeInfo.Values)
                {
                    seeds = Math.Max(seeds, si.Complete);
                    leechers = Math.Max(leechers, si.Incomplete);
                }
            return (seeds, leechers);
        }
    }

    public bool IsActive => State is not (TorrentState.Stopped or TorrentState.Stopping or TorrentState.Error);

    /// <summary>После (пере)создания менеджера: счётчики монитора снова с нуля</summary>
    internal void InitTransferStats()
    {
        // The base restarts from the saved totals. The last readings go back to zero because a
        // fresh monitor counts from zero.
        _baseDownloaded = Record.Downloaded;
        _baseUploaded = Record.Uploaded;
        _lastMonitorDownloaded = _lastMonitorUploaded = 0;
    }

    /// <summary>Счётчики в запись — перед остановкой (переживают перезапуск)</summary>
    internal void FlushTransferStats()
    {
        // Reading the getters here also folds any pending counter drop into the base before
        // saving.
        Record.Downloaded = Downloaded;
        Record.Uploaded = Uploaded;
    }

    /// <summary>Старый менеджер остановлен, вместо него — пересозданный</summary>
    internal void ReplaceManager(TorrentManager manager)
    {
        // The flush has to come first. After the swap, Downloaded would read the new monitor and
        // the old session's bytes would be lost. InitTransferStats then rebuilds the base from the
        // flushed totals.
        FlushTransferStats();
        Manager = manager;
        InitTransferStats();
    }

    /// <summary>Доступность</summary>
    public double Availability { get; internal set; } = -1; // -1 = ещё считается
}
