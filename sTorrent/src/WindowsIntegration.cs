using System.Runtime.InteropServices;
using Microsoft.Win32;
using sTorrent.Core;

namespace sTorrent;

/// <summary>
/// Windows-side file associations (.torrent, magnet:) and autostart.
/// Associations are per-user (HKCU), so no elevation is needed.
/// </summary>
internal static partial class WindowsIntegration
{
    private const string ProgId = "sTorrent.torrent";
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string AppName = "sTorrent";

    public const string MinimizedArg = "--minimized";

    /// <summary>
    /// Every registry value is built from this path, so moving the executable breaks the
    /// association and IsAssociated turns false until registration runs again.
    /// </summary>
    private static string Exe =>
        Environment.ProcessPath ?? throw new InvalidOperationException(Tr.T("Не удалось определить путь к программе."));

    /// <summary>
    /// Quoting %1 keeps a torrent path or magnet link with spaces or ampersands as a single
    /// argument.
    /// </summary>
    private static string OpenCommand => $"\"{Exe}\" \"%1\"";

    public static void RegisterTorrentFiles()
    {
        using var classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes")!;

        using (var ext = classes.CreateSubKey(".torrent")!)
        {
            ext.SetValue("", ProgId);
            ext.SetValue("Content Type", "application/x-bittorrent");
        }
        using (var prog = classes.CreateSubKey(ProgId)!)
        {
            prog.SetValue("", Tr.T("Торрент-файл"));
            using (var icon = prog.CreateSubKey("DefaultIcon")!)
                icon.SetValue("", $"\"{Exe}\",0");
            using var open = prog.CreateSubKey(@"shell\open\command")!;
            open.SetValue("", OpenCommand);
        }
        NotifyShell();
    }

    public static void RegisterMagnetLinks()
    {
        using var classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes")!;
        using var magnet = classes.CreateSubKey("magnet")!;
        magnet.SetValue("", "URL:Magnet link");
        // An empty "URL Protocol" value is what makes the shell treat magnet: as a URL scheme
        // rather than a plain file class.
        magnet.SetValue("URL Protocol", "");
        using (var icon = magnet.CreateSubKey("DefaultIcon")!)
            icon.SetValue("", $"\"{Exe}\",0");
        using var open = magnet.CreateSubKey(@"shell\open\command")!;
        open.SetValue("", OpenCommand);
        NotifyShell();
    }

    /// <summary>True when this application is the registered handler for .torrent and magnet: links.</summary>
    public static bool IsAssociated()
    {
        // ClassesRoot merges HKCU over HKLM, so this sees whichever handler wins for the user,
        // including one registered machine-wide by another program.
        using var extKey = Registry.ClassesRoot.OpenSubKey(".torrent");
        var ext = extKey?.GetValue("") as string;
        using var progKey = ext is null ? null : Registry.ClassesRoot.OpenSubKey($@"{ext}\shell\open\command");
        var progCommand = progKey?.GetValue("") as string;
        using var magnetKey = Registry.ClassesRoot.OpenSubKey(@"magnet\shell\open\command");
        var magnetCommand = magnetKey?.GetValue("") as string;
        // A substring check, so a command that merely mentions this path, or a path that contains
        // it, also counts as associated.
        return progCommand?.Contains(Exe, StringComparison.OrdinalIgnoreCase) == true
            && magnetCommand?.Contains(Exe, StringComparison.OrdinalIgnoreCase) == true;
    }

    public static bool IsAutostartEnabled()
    {
        using var run = Registry.CurrentUser.OpenSubKey(RunKey);
        // Compared by path, so an entry left behind by a copy in another folder reads as disabled.
        return run?.GetValue(AppName) is string value && value.Contains(Exe, StringComparison.OrdinalIgnoreCase);
    }

    public static void SetAutostart(bool enabled)
    {
        using var run = Registry.CurrentUser.CreateSubKey(RunKey)!;
        // MinimizedArg is appended so a Windows start opens straight to the tray.
        if (enabled)
            run.SetValue(AppName, $"\"{Exe}\" {MinimizedArg}");
        else if (run.GetValue(AppName) is not null)
            run.DeleteValue(AppName);
    }

    // ----- Power management -----

    private static bool _sleepBlocked;

    /// <summary>
    /// Keeps the system awake while any torrent is active, so downloads and seeding continue
    /// when the machine is left running. Unlike power plans, a thread state is
    /// per-thread and is reset automatically when the application exits.
    /// </summary>
    public static void BlockSleep(bool block)
    {
        // The static flag avoids repeat calls, but the execution state belongs to the calling
        // thread, so block and unblock must come from the same thread.
        if (block == _sleepBlocked)
            return;
        _sleepBlocked = block;
        // ES_CONTINUOUS alone clears the earlier system-required request.
        SetThreadExecutionState(block
            ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED
            : ES_CONTINUOUS);
    }

    /// <summary>
    /// Values of the Win32 EXECUTION_STATE flags used with SetThreadExecutionState.
    /// </summary>
    private const uint ES_CONTINUOUS = 0x80000000;
    private const uint ES_SYSTEM_REQUIRED = 0x00000001;

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flags);

    /// <summary>Tells the shell the association changed, so Explorer shows the new icons.</summary>
    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, uint flags, nint item1, nint item2);

    private static void NotifyShell() =>
        SHChangeNotify(0x08000000 /* SHCNE_ASSOCCHANGED */, 0, 0, 0);
}
