using MonoTorrent;

namespace sTorrent.Core;

/// <summary>
/// The message is built through Translation with the torrent name inserted.
/// </summary>
public sealed class DuplicateTorrentException(string name) : Exception(Translation.Format("Торрент «{0}» уже есть в списке.", name));

/// <summary>
/// By default a torrent has no label, skips no files and starts as soon as it is added.
/// </summary>
public sealed class AddTorrentOptions
{
    /// <summary>Метка — необязательный ярлык для группировки</summary>
    public string Label { get; set; } = "";

    public bool Hidden { get; set; }

    /// <summary>Запустить сразу после добавления</summary>
    public bool Start { get; set; } = true;

    /// <summary>
    /// Индексы файлов, которые не загружать.
    /// </summary>
    public ISet<int> SkippedFiles { get; set; } = new HashSet<int>();

    /// <summary>Своя папка сохранения</summary>
    public string? SavePath { get; set; }

    /// <summary>
    /// Класть в папку метки; null — по умолчанию.
    /// </summary>
    public bool? UseLabelFolder { get; set; }

    /// <summary>
    /// Данные уже проверены.
    /// </summary>
    public bool DataVerified { get; set; }
}
