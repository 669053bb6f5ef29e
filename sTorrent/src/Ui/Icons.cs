using MonoTorrent.Client;
using sTorrent.Core;

namespace sTorrent.Ui;

/// <summary>
/// Images for commands, states and categories. No art ships yet: every kind is a blank,
/// transparent placeholder of the asked size.
/// </summary>
internal static class Icons
{
    // One shared image per size: the list asks for an icon on every paint.
    private static readonly Dictionary<int, Image> Images = [];
    private static readonly Dictionary<int, Icon> AppIcons = [];

    public static Image Get(IconKind kind, int size = 16)
    {
        if (!Images.TryGetValue(size, out var image))
            Images[size] = image = new Bitmap(size, size);
        return image;
    }

    /// <summary>The state icon of a row in the torrent list.</summary>
    public static IconKind ForState(TorrentItem item) => item.IsError ? IconKind.Error : item.State switch
    {
        TorrentState.Hashing or TorrentState.HashingPaused => IconKind.Checking,
        TorrentState.Metadata or TorrentState.FetchingHashes => IconKind.Metadata,
        TorrentState.Downloading => IconKind.Downloading,
        TorrentState.Seeding => IconKind.Seeding,
        TorrentState.Paused => IconKind.Paused,
        _ => item.IsComplete ? IconKind.Completed : IconKind.Stopped,
    };

    /// <summary>The application icon (window, tray): blank as well.</summary>
    public static Icon AppIcon(int size)
    {
        if (!AppIcons.TryGetValue(size, out var icon))
            AppIcons[size] = icon = Icon.FromHandle(((Bitmap)Get(IconKind.App, size)).GetHicon());
        return icon;
    }
}
