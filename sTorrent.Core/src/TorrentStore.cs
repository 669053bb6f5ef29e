using MonoTorrent;

namespace sTorrent.Core;

/// <summary>
/// Сохранённый торрент: то, что нужно восстановить после перезапуска.
/// </summary>
public sealed class TorrentRecord
{
    /// <summary>Хеш информации — идентификатор в клиенте.</summary>
    public string InfoHash { get; set; } = "";

    /// <summary>Отображаемое имя (фактическое — после получения метаданных).</summary>
    public string Name { get; set; } = "";

    /// <summary>Путь к .torrent файлу — для торрентов по файлу.</summary>
    public string? TorrentFile { get; set; }

    /// <summary>Магнет-ссылка — для торрентов по ссылке.</summary>
    public string? MagnetUri { get; set; }

    /// <summary>Копия .torrent в хранилище клиента.</summary>
    public string? StoredTorrentCopy { get; set; }

    /// <summary>
    /// Метка — группа и он же ярлык (см. <see cref="TorrentRecord.UseLabelFolder"/>).
    /// </summary>
    public string Label { get; set; } = "";

    public bool Hidden { get; set; }

    /// <summary>Не раздавать.</summary>
    public bool NoUpload { get; set; }

    /// <summary>Момент добавления.</summary>
    public DateTime AddedOn { get; set; } = DateTime.Now;

    /// <summary>
    /// Папка торрента: пусто — папка движка.
    /// </summary>
    public string SavePath { get; set; } = "";

    /// <summary>Папка задана меткой</summary>
    public bool LabelManagedPath { get; set; }

    public bool LabelMovePending { get; set; }

    /// <summary>
    /// Класть в папку метки; null — по умолчанию.
    /// </summary>
    public bool? UseLabelFolder { get; set; }

    /// <summary>
    /// Данные лежат в папке завершённых.
    /// </summary>
    public bool InCompletedFolder { get; set; }

    /// <summary>
    /// Перенос в папку завершённых ещё не выполнен.
    /// </summary>
    public bool CompletedMovePending { get; set; }

    /// <summary>Момент завершения.</summary>
    public DateTime? CompletedOn { get; set; }

    /// <summary>
    /// Принудительный запуск в обход очереди.
    /// </summary>
    public bool ForceStart { get; set; }

    /// <summary>Позиция в очереди (0 — первый).</summary>
    public int QueueIndex { get; set; }

    /// <summary>Запущен — сохраняется, чтобы пережить перезапуск клиента.</summary>
    public bool Running { get; set; } = true;

    /// <summary>Накопленные за прошлые запуски счётчики — переживают кнопку Стоп
    /// и перезапуск (иначе Загружено/Отдано/Рейтинг сбрасывались бы в ноль).</summary>
    public long Downloaded { get; set; }
    /// <summary>
    /// FlushTransferStats writes these totals and InitTransferStats reads them back as the base.
    /// They include every earlier session.
    /// </summary>
    public long Uploaded { get; set; }

    /// <summary>
    /// Время раздачи и работы в секундах — копится между запусками.
    /// </summary>
    public long SeedingSeconds { get; set; }
    public long ActiveSeconds { get; set; }

    /// <summary>
    /// Момент последней активности.
    /// </summary>
    public DateTime? LastActive { get; set; }

    /// <summary>Цель раздачи достигнута</summary>
    public bool SeedGoalReached { get; set; }

    public string? CompletedFilesMap { get; set; }

    public bool SkippedFilesPacked { get; set; }

    /// <summary>0 — общий лимит</summary>
    public int MaxDownloadKBps { get; set; }
    /// <summary>
    /// As with the download limit, 0 falls back to the general limit.
    /// </summary>
    public int MaxUploadKBps { get; set; }
    /// <summary>
    /// 0 likewise means the general connection limit applies.
    /// </summary>
    public int MaxConnections { get; set; }
    /// <summary>
    /// The default of -1 is distinct from 0, so an unset value is not the same as an explicit zero.
    /// </summary>
    public int SeedRatioPercent { get; set; } = -1;
    public int SeedMinutes { get; set; } = -1;

    /// <summary>Трекеры, добавленные и убранные без правки .torrent.</summary>
    public List<string> AddedTrackers { get; set; } = [];
    public List<string> RemovedTrackers { get; set; } = [];

    /// <summary>
    /// Приоритеты файлов.
    /// </summary>
    public Dictionary<string, Priority> FilePriorities { get; set; } = [];

    /// <summary>null — по общей настройке.</summary>
    public bool? AllowDht { get; set; }
    /// <summary>
    /// As with AllowDht, null means the general setting applies.
    /// </summary>
    public bool? AllowPeerExchange { get; set; }
}

/// <summary>Файл торрентов: список сохранённых.</summary>
public sealed class TorrentStore
{
    public List<TorrentRecord> Torrents { get; set; } = [];

    /// <summary>
    /// If JsonFile.Load returns null, an empty store is used, so a first start needs no file.
    /// </summary>
    public static TorrentStore Load() =>
        JsonFile.Load<TorrentStore>(AppPaths.TorrentsFile) ?? new();

    /// <summary>
    /// The whole list is written to AppPaths.TorrentsFile on every save.
    /// </summary>
    public void Save() => JsonFile.Save(AppPaths.TorrentsFile, this);
}
