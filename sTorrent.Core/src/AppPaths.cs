/*
 * Decides where the app keeps its data: beside the executable when a file named "portable" sits
 * there, otherwise under the user's ApplicationData folder. Every file path is rebuilt from
 * DataDirectory on each read, so Override redirects them all, and EnsureCreated makes the folders.
 */
namespace sTorrent.Core;

/// <summary>
/// Centralizes where sTorrent stores its files. Portable mode keeps everything
/// next to the executable instead of in %AppData%.
/// </summary>
public static class AppPaths
{
    public static bool IsPortable =>
        File.Exists(Path.Combine(AppContext.BaseDirectory, "portable"));

    /// <summary>
    /// Set once when the class is first used, so adding or removing the portable marker later does
    /// not move the data.
    /// </summary>
    public static string DataDirectory { get; private set; } = DefaultDataDirectory();

    public static string SettingsFile => Path.Combine(DataDirectory, "settings.json");
    public static string TorrentsFile => Path.Combine(DataDirectory, "torrents.json");
    public static string TorrentFilesDirectory => Path.Combine(DataDirectory, "torrents");
    public static string EngineCacheDirectory => Path.Combine(DataDirectory, "engine");
    public static string LogFile => Path.Combine(DataDirectory, "sTorrent.log");

    public static string DefaultDownloadDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

    public static void Override(string dataDirectory)
    {
        // A relative argument resolves against the working directory at call time.
        DataDirectory = Path.GetFullPath(dataDirectory);
    }

    public static void EnsureCreated()
    {
        // CreateDirectory leaves existing folders alone, so repeated calls are harmless.
        Directory.CreateDirectory(DataDirectory);
        Directory.CreateDirectory(TorrentFilesDirectory);
        Directory.CreateDirectory(EngineCacheDirectory);
    }

    private static string DefaultDataDirectory()
    {
        if (IsPortable)
            return Path.Combine(AppContext.BaseDirectory, "data");

        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "sTorrent");
    }
}
