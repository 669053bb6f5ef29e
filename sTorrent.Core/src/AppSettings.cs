using System.Text.Json;

namespace sTorrent.Core;

/// <summary>What the main window remembers between runs.</summary>
public sealed class UiState
{
    public List<string>? Columns { get; set; }
    public Dictionary<string, int> ColumnWidths { get; set; } = new();
    /// <summary>The list sorts by date added until a column is clicked.</summary>
    public string SortColumn { get; set; } = "Added";
    public bool SortDescending { get; set; }
    public string SettingsPage { get; set; } = "";

    /// <summary>Normal (not maximized) window bounds; empty until the window is first closed.</summary>
    public int[]? WindowBounds { get; set; }
    public bool Maximized { get; set; }
    public int SidebarWidth { get; set; }
    public int DetailsSplitter { get; set; }
    public bool ShowToolbar { get; set; } = true;
    public bool ShowStatus { get; set; } = true;
    public bool ShowSidebar { get; set; } = true;
    public bool ShowDetails { get; set; } = true;
    /// <summary>Where the torrent creator last chose its source from, and last saved a .torrent.</summary>
    public string? CreateTorrentSourceFolder { get; set; }
    public string? CreateTorrentSaveFolder { get; set; }
}

/// <summary>
/// All user settings, stored in <see cref="AppPaths.SettingsFile"/>. One live object is shared by
/// the window and the service; the Settings dialog edits a <see cref="Clone"/> and hands it back
/// through <see cref="CopyFrom"/>.
/// </summary>
public sealed class AppSettings
{
    // General
    public bool CheckAssociationsOnStartup { get; set; } = true;
    public bool StartWithWindows { get; set; }
    public bool StartMinimized { get; set; }
    public bool CheckForUpdates { get; set; } = true;
    public bool AutoInstallUpdates { get; set; }
    public string? SkippedUpdateVersion { get; set; }
    public bool UsePartialFileSuffix { get; set; }
    public bool PreallocateFiles { get; set; }
    public bool PreventSleep { get; set; } = true;
    /// <summary>"" chooses the language from the system.</summary>
    public string Language { get; set; } = "";

    // Interface
    public bool ConfirmDelete { get; set; } = true;
    public bool ConfirmDeleteTracker { get; set; } = true;
    public bool ConfirmExit { get; set; }
    public bool AlternateRowColors { get; set; }
    public bool SpeedInTitle { get; set; }
    public bool LimitsInStatusBar { get; set; }
    public bool CloseToTray { get; set; }
    public bool MinimizeToTray { get; set; }
    public bool ShowTrayIcon { get; set; } = true;
    public bool SingleClickTrayOpen { get; set; }
    public bool NotifyOnComplete { get; set; } = true;
    public bool ActivateOnBalloonClick { get; set; } = true;
    public bool DontStartAutomatically { get; set; }
    public bool ActivateOnAdd { get; set; }
    public bool ShowAddDialog { get; set; } = true;
    public DoubleClickAction DoubleClickSeeding { get; set; } = DoubleClickAction.OpenFolder;
    public DoubleClickAction DoubleClickDownloading { get; set; } = DoubleClickAction.Properties;

    // Folders
    public bool UseDownloadDirectory { get; set; }
    public string DownloadDirectory { get; set; } = "";
    public bool MoveCompleted { get; set; }
    public string MoveCompletedDirectory { get; set; } = "";
    public bool StoreTorrentFiles { get; set; }
    public string StoreTorrentFilesDirectory { get; set; } = "";
    public bool MoveCompletedTorrentFiles { get; set; }
    public string MoveCompletedTorrentFilesDirectory { get; set; } = "";
    public bool AutoLoadTorrents { get; set; }
    public string AutoLoadDirectory { get; set; } = "";
    public bool AutoLoadDelete { get; set; }

    // Labels
    public List<string> Labels { get; set; } = new();
    public bool UseLabelFolders { get; set; }
    public bool MoveOnLabelChange { get; set; }

    // Connection
    public int ListenPort { get; set; } = PortPicker.RandomFreePort();
    public bool UsePortForwarding { get; set; } = true;
    public bool RandomPortOnStart { get; set; }

    // Speed, KB/s; 0 is unlimited
    public int MaxUploadKBps { get; set; }
    public int MaxDownloadKBps { get; set; }
    public bool UseIdleUploadLimit { get; set; }
    public int IdleUploadKBps { get; set; }
    public int MaxConnections { get; set; } = 200;
    public int MaxConnectionsPerTorrent { get; set; } = 50;
    public int UploadSlotsPerTorrent { get; set; } = 4;

    // BitTorrent
    public bool EnableDht { get; set; } = true;
    public bool EnablePeerExchange { get; set; } = true;
    public bool EnableDhtForNewTorrents { get; set; } = true;
    public bool EnableLocalPeerDiscovery { get; set; } = true;
    public bool EnableUtp { get; set; } = true;
    public bool EnableScrape { get; set; } = true;
    public EncryptionMode Encryption { get; set; } = EncryptionMode.Enabled;

    // Transfer cap
    public bool TransferCapEnabled { get; set; }
    public int TransferCapAmount { get; set; } = 10;
    public TransferCapUnit TransferCapUnit { get; set; } = TransferCapUnit.GB;
    public int TransferCapPeriodDays { get; set; } = 31;
    public TransferCapType TransferCapType { get; set; } = TransferCapType.Both;

    // Queue
    public int MaxActiveTorrents { get; set; } = 8;
    public int MaxActiveDownloads { get; set; } = 5;
    public int SeedRatioPercent { get; set; } = 150;
    public int SeedMinutes { get; set; }
    public bool PrioritizeSeeding { get; set; }
    public bool LimitAfterGoal { get; set; }
    public int AfterGoalUploadKBps { get; set; } = 5;
    public bool StopAgainAfterGoal { get; set; }

    // Scheduler: 168 cells of '0'–'3' (ScheduleMode), Monday 00:00 first
    public bool SchedulerEnabled { get; set; }
    public string Schedule { get; set; } = new('0', Scheduler.Cells);
    public int SchedulerUploadKBps { get; set; }
    public int SchedulerDownloadKBps { get; set; }

    // Cache
    public bool OverrideCacheSize { get; set; }
    public int CacheSizeMB { get; set; } = 32;
    public bool CacheReads { get; set; }

    // Run program
    public string RunOnComplete { get; set; } = "";
    public string RunOnStateChange { get; set; } = "";

    public UiState Ui { get; set; } = new();

    public static AppSettings Load() => JsonFile.Load<AppSettings>(AppPaths.SettingsFile) ?? new AppSettings();

    public void Save() => JsonFile.Save(AppPaths.SettingsFile, this);

    /// <summary>A deep copy.</summary>
    public AppSettings Clone() => JsonSerializer.Deserialize<AppSettings>(JsonSerializer.Serialize(this))!;

    /// <summary>Takes every value of another object, so that whoever holds this one sees them.</summary>
    public void CopyFrom(AppSettings other)
    {
        foreach (var property in typeof(AppSettings).GetProperties().Where(p => p.CanWrite))
            property.SetValue(this, property.GetValue(other));
    }
}
