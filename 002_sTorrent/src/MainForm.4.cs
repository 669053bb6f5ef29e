using System.Drawing;
using System.Windows.Forms;
using MonoTorrent;
using MonoTorrent.Client;
using sTorrent.Core;
using Tr = sTorrent.Core.Tr;
using sTorrent.Forms;
using sTorrent.Forms.Settings;
using sTorrent.Ui;
using sTorrent.Updates;

namespace sTorrent;

internal sealed partial class MainForm : Form
{
    private static string AppTitle => "sTorrent " + AppVersion.Short;

    private readonly ContextMenuStrip _columnsMenu = new();
    private readonly PiecesBar _piecesBar = new() { Dock = DockStyle.Fill };
    private readonly Dictionary<string, Label> _generalValues = new();
    private readonly ImageList _sidebarIcons = new() { ColorDepth = ColorDepth.Depth32Bit };
    private string _labelsSignature = "";
    private readonly HashSet<string> _collapsedLabels = new(StringComparer.OrdinalIgnoreCase);
    private readonly Updater _updater = new();
    private DateTime _nextUpdateCheck = DateTime.MaxValue;

    public MainForm(AppSettings settings, string[] startupArgs)
    {
        InitializeComponent();
        FormSetup.Apply(this);
        _settings = settings;
        // "--minimized" is removed from the arguments so that the remaining ones can be treated as
        // files or links to add.
        _startMinimized = settings.StartMinimized || startupArgs.Contains("--minimized");
        _startupArgs = startupArgs.Where(a => a != "--minimized").ToArray();
        Text = AppTitle;
        SetupIcons();
        BuildSidebar();
        BuildDetails();
        SetupUpdates();
        SetupTray();
        RestoreWindowState();
        SetUiEnabled(false);
        _statusInfo.Text = Tr.T("Запуск движка…");
        Log.EntryAdded += OnLogEntry;
    }

    private void SetupIcons()
    {
        var size = LogicalToDeviceUnits(24);
        _toolbar.ImageScalingSize = new(size, size);

        Assign(_btnAdd, IconKind.Add);
        Assign(_btnAddUrl, IconKind.AddUrl);
        Assign(_btnCreate, IconKind.Create);
        Assign(_btnRemove, IconKind.Remove);
        Assign(_btnStart, IconKind.Start);
        Assign(_btnPause, IconKind.Pause);
        Assign(_btnStop, IconKind.Stop);
        Assign(_btnUp, IconKind.MoveUp);
        Assign(_btnDown, IconKind.MoveDown);
        Assign(_btnSettings, IconKind.Settings);
        _search.Size = new Size(LogicalToDeviceUnits(200), _search.Height);

        foreach (var (item, kind) in new[]
        {
            (_menuAddTorrent, IconKind.Add),
            (_menuAddUrl, IconKind.AddUrl),
            (_menuCreateTorrent, IconKind.Create),
            (_menuSettings, IconKind.Settings),
            (_tmOpenFolder, IconKind.Folder),
            (_tmStart, IconKind.Start),
            (_tmPause, IconKind.Pause),
            (_tmStop, IconKind.Stop),
            (_tmQueueUp, IconKind.MoveUp),
            (_tmQueueDown, IconKind.MoveDown),
            (_tmLabel, IconKind.Label),
            (_tmRemove, IconKind.Remove),
            (_tmProperties, IconKind.Settings),
            (_sidebarNewLabel, IconKind.Label),
            (_sidebarOpenFolder, IconKind.Folder),
            (_fmShowInFolder, IconKind.Folder),
            (_trayStartAll, IconKind.Start),
            (_trayStopAll, IconKind.Stop),
        })
        {
            item.Image = Icons.Get(kind);
        }
    }

    /// <summary>
    /// The engine starts here rather than in the constructor so the window is already on screen
    /// with the UI disabled and the startup status text showing. If the start fails, _exiting is
    /// set so that Close() is not turned into hiding in the tray.
    /// </summary>
    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        try
        {
            _service = await TorrentService.StartAsync(_settings);
        }
        catch (Exception ex)
        {
            Log.Error(Tr.T("Не удалось запустить движок"), ex);
            MessageBox.Show(this, Tr.T("Не удалось запустить торрент-движок:\n") + ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Error);
            _exiting = true;
            Close();
            return;
        }
        _service.TorrentCompleted += OnTorrentCompleted;
        _service.ItemsChanged += RefreshAll;
        SetUiEnabled(true);
        // Autostart is read back from Windows before ApplyUiSettings runs, so that it finds no
        // mismatch and does not rewrite the registry entry from a stale saved value.
        _settings.StartWithWindows = WindowsIntegration.IsAutostartEnabled();
        ApplyUiSettings();
        _statusInfo.Text = "";
        RefreshAll();
        _list.Focus();
        _timer.Start();
        // Hiding to the tray happens only after the engine has started and the list has been
        // filled, so the tray icon appears with live data behind it.
        if (_startMinimized)
        {
            HideToTray();
        }
        CheckAssociations();
        // Torrents passed on the command line are handled only now, because adding them needs
        // _service.
        HandleExternalArgs(_startupArgs, true);
        ReportUnreadableFiles();
    }

    private void ReportUnreadableFiles()
    {
        foreach (var failure in JsonFile.TakeFailures())
        {
            var copy = failure.BrokenCopy;
            var message = Tr.F("Не удалось прочитать файл «{0}»: он повреждён. Программа запущена с пустыми данными из этого файла.", Path.GetFileName(failure.Path))
                + "\n\n"
                + (copy != null
                    ? Tr.F("Повреждённый файл сохранён как:\n{0}\nЕго можно восстановить вручную.", copy)
                    : Tr.F("Сохранить копию повреждённого файла не удалось: {0}", failure.Path));
            Log.Warning(message.Replace("\n", " "));
            MessageBox.Show(Visible ? this : null, message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private async void OnTimerTick(object? sender, EventArgs e)
    {
        await OnTimerAsync();
    }

    private async Task OnTimerAsync()
    {
        if (_service is null)
        {
            return;
        }
        try
        {
            await _service.TickAsync(DateTime.Now);
        }
        catch (Exception ex)
        {
            Log.Error(Tr.T("Ошибка обработки очереди"), ex);
        }
        // _service is checked again after the await because the form may have begun closing during
        // the tick and set it to null.
        if (_service is null)
        {
            return;
        }
        MaybeCheckForUpdates();
        // Sleep is blocked only while some item is downloading, seeding, hashing or moving its
        // files; in every other case the block is released.
        WindowsIntegration.BlockSleep(_settings.PreventSleep && _service.Items.Any(i =>
            i.State is TorrentState.Downloading or TorrentState.Seeding or TorrentState.Hashing || i.IsMoving));
        RefreshAll();
    }

    private void CheckAssociations()
    {
        if (AppPaths.IsPortable || !_settings.CheckAssociationsOnStartup || WindowsIntegration.IsAssociated())
        {
            return;
        }
        var answer = MessageBox.Show(
            this,
            Tr.T("sTorrent не является программой по умолчанию для .torrent-файлов и magnet-ссылок.\n\nСделать sTorrent программой по умолчанию?\n\n")
                + Tr.T("«Нет» — больше не спрашивать (включить проверку снова можно в «Настройки → Общие»)."),
            "sTorrent",
            MessageBoxButtons.YesNoCancel,
            MessageBoxIcon.Question);
        // Cancel leaves the setting unchanged, so the question is asked again at the next start;
        // only No turns the check off for good.
        if (answer == DialogResult.Yes)
        {
            try
            {
                WindowsIntegration.RegisterTorrentFiles();
                WindowsIntegration.RegisterMagnetLinks();
            }
            catch (Exception ex)
            {
                Log.Error(Tr.T("Не удалось назначить ассоциации"), ex);
            }
        }
        else if (answer == DialogResult.No)
        {
            _settings.CheckAssociationsOnStartup = false;
            _settings.Save();
        }
    }

    private void ApplyUiSettings()
    {
        // The tray icon is forced visible while the window is hidden, even if the user turned it
        // off; otherwise there would be no way back to the window.
        _tray.Visible = _settings.ShowTrayIcon || !Visible;
        _list.AlternateRowColors = _settings.AlternateRowColors;
        _list.Invalidate();
        if (!_settings.SpeedInTitle)
        {
            Text = AppTitle;
        }
        try
        {
            if (WindowsIntegration.IsAutostartEnabled() != _settings.StartWithWindows)
            {
                WindowsIntegration.SetAutostart(_settings.StartWithWindows);
            }
        }
        catch (Exception ex)
        {
            Log.Error(Tr.T("Не удалось изменить автозагрузку"), ex);
        }
    }

    /// <summary>
    /// On a user close with close-to-tray enabled the window only hides; ExitApplication sets
    /// _exiting first so menu and tray exits get past this check and really close.
    /// </summary>
    protected override async void OnFormClosing(FormClosingEventArgs e)
    {
        if (!_exiting && e.CloseReason == CloseReason.UserClosing && _settings.CloseToTray)
        {
            e.Cancel = true;
            HideToTray();
            return;
        }
        // The exit prompt is shown only while the engine runs and only once; _exitConfirmed stays
        // true for the second Close() issued after disposal, so the user is not asked twice.
        if (_service is not null && e.CloseReason == CloseReason.UserClosing && _settings.ConfirmExit && !_exitConfirmed
            && MessageBox.Show(this, Tr.T("Выйти из sTorrent? Загрузки и раздачи будут остановлены."), "sTorrent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            e.Cancel = true;
            // Resetting _exiting lets a later plain user close go back to hiding in the tray.
            _exiting = false;
            return;
        }
        _exitConfirmed = true;
        if (_service is not null)
        {
            // The first close is always cancelled while the service exists, because the engine
            // must be disposed asynchronously before the form may really close. Close() is called
            // again afterwards, when _service is null, and that pass falls through to the base
            // handler.
            e.Cancel = true;
            _timer.Stop();
            SaveWindowState();
            Hide();
            _tray.Visible = false;
            // _service is cleared before the await so timer ticks, drops and menu commands
            // arriving during disposal see no service and return early instead of using an engine
            // that is shutting down.
            var service = _service;
            _service = null;
            WindowsIntegration.BlockSleep(false);
            // The ready update is applied before the engine is disposed, while the process is
            // still certain to be running.
            ApplyReadyUpdateOnExit();
            await service.DisposeAsync();
            _exiting = true;
            Close();
            return;
        }
        SaveWindowState();
        _tray.Visible = false;
        base.OnFormClosing(e);
    }

    private void ExitApplication()
    {
        _exiting = true;
        Close();
    }

    private void SetUiEnabled(bool enabled)
    {
        _toolbar.Enabled = enabled;
        _list.Enabled = enabled;
        _sidebar.Enabled = enabled;
        foreach (ToolStripMenuItem item in _menu.Items)
        {
            // The File menu stays enabled even while the engine is not running, so Exit remains
            // reachable during startup.
            item.Enabled = enabled || item == _menuFile;
        }
    }

    // ---------------------------------------------------------------
    //  Добавление торрентов
    // ---------------------------------------------------------------

    private void AddLink(string link, string? label)
    {
        if (IsMagnet(link))
        {
            AddMagnet(link, label);
        }
        else if (IsHttp(link))
        {
            // The .torrent file is downloaded to a temporary file. The nested finally blocks clear
            // the status text even if the download fails, and delete the temporary file whether
            // the add succeeds, throws or is cancelled in the dialog.
            Run(async () =>
            {
                _statusInfo.Text = Tr.T("Загрузка .torrent…");
                string tmp;
                try
                {
                    tmp = await TorrentService.DownloadTorrentFileAsync(new Uri(link));
                }
                finally
                {
                    _statusInfo.Text = "";
                }
                try
                {
                    await AddTorrentFileAsync(tmp, label);
                }
                finally
                {
                    File.Delete(tmp);
                }
            });
        }
        else
        {
            MessageBox.Show(this, Tr.T("Это не похоже на magnet-ссылку или адрес .torrent-файла."), "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private void AddTorrentFiles(IEnumerable<string> paths, string? label)
    {
        // Only paths ending in .torrent are kept, so a drop that mixes in other files adds only
        // the torrents; with none left, or with the engine not running, nothing happens.
        var torrents = paths.Where(p => p.EndsWith(".torrent", StringComparison.OrdinalIgnoreCase)).ToList();
        if (torrents.Count == 0 || _service is null)
        {
            return;
        }
        Run(async () =>
        {
            foreach (var path in torrents)
            {
                // Files are added one after another so that their add dialogs appear one at a
                // time. A file that throws ends the loop and the rest are not added.
                await AddTorrentFileAsync(path, label);
            }
        });
    }

    private async Task AddTorrentFileAsync(string path, string? label)
    {
        // A file that cannot be parsed throws. Run is expected to report the error, because this
        // method is always awaited inside Run.
        if (!Torrent.TryLoad(path, out var torrent))
        {
            throw new InvalidDataException(Tr.F("Файл «{0}» не является корректным .torrent.", Path.GetFileName(path)));
        }

        var options = new AddTorrentOptions
        {
            Label = label ?? DefaultLabelForNewTorrent(),
            Start = !_settings.DontStartAutomatically,
        };

        if (_settings.ActivateOnAdd)
        {
            RestoreFromTray();
        }

        // An explicit label means the caller already chose where the torrent goes, so the add
        // dialog is skipped.
        if (_settings.ShowAddDialog && label is null)
        {
            using var dialog = new AddTorrentForm(_service, torrent, torrent.Name, options.Label, options.Start);
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            options = dialog.Options;
        }

        try
        {
            await _service.AddTorrentFileAsync(path, options);
        }
        catch (DuplicateTorrentException ex)
        {
            MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    private void AddMagnet(string uri, string? label)
    {
        if (!MagnetLink.TryParse(uri, out var magnet))
        {
            MessageBox.Show(this, Tr.T("Некорректная magnet-ссылка."), "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        var options = new AddTorrentOptions
        {
            Label = label ?? DefaultLabelForNewTorrent(),
            Start = !_settings.DontStartAutomatically,
        };

        if (_settings.ActivateOnAdd)
        {
            RestoreFromTray();
        }

        if (_settings.ShowAddDialog && label is null)
        {
            // A magnet link may have no display name, so the info hash in hex is shown instead.
            using var dialog = new AddTorrentForm(_service, null, magnet.Name ?? magnet.InfoHashes.V1OrV2.ToHex(), options.Label, options.Start);
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            options = dialog.Options;
        }

        Run(async () =>
        {
            try
            {
                await _service.AddMagnetAsync(uri, options);
            }
            catch (DuplicateTorrentException ex)
            {
                MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        });
    }

    private void OnDragEnterFiles(object? sender, DragEventArgs e)
    {
        if (e.Data?.GetDataPresent(DataFormats.FileDrop) ?? false)
        {
            e.Effect = DragDropEffects.Copy;
            return;
        }
        if (e.Data?.GetDataPresent(DataFormats.Text) ?? false)
        {
            // Plain text is accepted only if, once trimmed, it is a magnet link; for any other
            // text the drop effect stays None.
            if (e.Data.GetData(DataFormats.Text) is string text && IsMagnet(text.Trim()))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }
    }

    private void OnDragDropFiles(object? sender, DragEventArgs e)
    {
        if (e.Data?.GetData(DataFormats.FileDrop) is string[] files)
        {
            AddTorrentFiles(files, null);
            return;
        }
        if (e.Data?.GetData(DataFormats.Text) is string text && IsMagnet(text.Trim()))
        {
            AddMagnet(text.Trim(), null);
        }
    }

    // ---------------------------------------------------------------
    //  Создание торрент-файла
    // ---------------------------------------------------------------

    private void ShowCreateTorrent()
    {
        if (_service is null)
        {
            return;
        }
        // Only one create-torrent window may be open; a second request just brings the existing
        // one to the front.
        if (_createTorrentForm is not null && !_createTorrentForm.IsDisposed)
        {
            _createTorrentForm.Activate();
            return;
        }
        // The callback seeds each created torrent with DataVerified set, because the files are the
        // ones the torrent was just built from, so hashing is skipped.
        _createTorrentForm = new CreateTorrentForm(_settings, SeedCreatedTorrentAsync);
        _createTorrentForm.FormClosed += (_, _) =>
        {
            _settings.Save();
            _createTorrentForm = null;
        };
        _createTorrentForm.Show(this);
    }

    private async Task SeedCreatedTorrentAsync(string torrentPath, string savePath)
    {
        if (_service is null)
        {
            return;
        }
        try
        {
            // Файлы созданы на месте → раздаём без проверки.
            await _service.AddTorrentFileAsync(torrentPath, new AddTorrentOptions
            {
                SavePath = savePath,
                Start = true,
                DataVerified = true,
            });
        }
        catch (DuplicateTorrentException ex)
        {
            MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        RefreshAll();
    }

    private void ShowSettings()
    {
        if (_service is null)
        {
            return;
        }
        // The apply callback may run several times while the dialog is open, so the flag is ORed
        // and a change made earlier is kept even if a later apply leaves the language unchanged.
        var languageChanged = false;
        using var dialog = new SettingsForm(
            _settings,
            _service.History,
            _service.Items.Select(i => i.Label).Where(l => l.Length > 0).Distinct().ToList(),
            async changed =>
            {
                // Folder rules are snapshotted before copying the settings, so a change can be
                // reported; torrents that were already added keep their current location.
                var before = (_settings.UseDownloadDirectory, _settings.DownloadDirectory, _settings.MoveCompletedDirectory, _settings.UseLabelFolders);
                var languageBefore = Tr.Resolve(_settings.Language);
                _settings.CopyFrom(changed);
                // Languages are compared after Resolve, so switching between an automatic choice
                // and the language it resolves to does not count as a change.
                languageChanged |= Tr.Resolve(_settings.Language) != languageBefore;
                try
                {
                    await _service.ApplySettingsAsync();
                }
                catch (Exception ex)
                {
                    Log.Error(Tr.T("Не удалось применить настройки"), ex);
                    MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                ApplyUiSettings();
                RefreshAll();
                if (before != (_settings.UseDownloadDirectory, _settings.DownloadDirectory, _settings.MoveCompletedDirectory, _settings.UseLabelFolders))
                {
                    Log.Info(Tr.T("Правила папок изменены. Уже добавленные торренты остаются на месте; ")
                            + Tr.T("используйте «Переместить в папку метки», чтобы перенести их."));
                }
            });
        dialog.ShowDialog(this);
        _settings.Save();

        if (languageChanged)
        {
            var restart = MessageBox.Show(
                this,
                Tr.T("Язык интерфейса сменится после перезапуска программы. Перезапустить сейчас?"),
                "sTorrent",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            if (restart == DialogResult.Yes)
            {
                // A restart sets _exitConfirmed so that the exit prompt does not appear, then goes
                // through the normal safe shutdown.
                Program.RestartRequested = true;
                _exitConfirmed = true;
                ExitApplication();
            }
        }
    }

    // ---------------------------------------------------------------
    //  Команды меню и панели
    // ---------------------------------------------------------------

    private void OnAddTorrentClick(object? sender, EventArgs e)
    {
        AddTorrentFromFileDialog();
    }

    private void OnAddUrlClick(object? sender, EventArgs e)
    {
        AddFromUrlDialog();
    }

    private void OnCreateTorrentClick(object? sender, EventArgs e)
    {
        ShowCreateTorrent();
    }

    private void OnExitClick(object? sender, EventArgs e)
    {
        ExitApplication();
    }

    private void OnSettingsClick(object? sender, EventArgs e)
    {
        ShowSettings();
    }

    private void OnRemoveClick(object? sender, EventArgs e)
    {
        RemoveSelected(false);
    }

    private void OnRemoveWithDataClick(object? sender, EventArgs e)
    {
        RemoveSelected(true);
    }

    private void OnStartClick(object? sender, EventArgs e)
    {
        ForSelected(t => _service!.StartAsync(t));
    }

    private void OnForceStartClick(object? sender, EventArgs e)
    {
        ForSelected(t => _service!.ForceStartAsync(t));
    }

    private void OnPauseClick(object? sender, EventArgs e)
    {
        ForSelected(t => _service!.PauseAsync(t));
    }

    private void OnStopClick(object? sender, EventArgs e)
    {
        ForSelected(t => _service!.StopAsync(t));
    }

    private void OnStartAllClick(object? sender, EventArgs e)
    {
        ForAll(t => _service!.StartAsync(t));
    }

    private void OnStopAllClick(object? sender, EventArgs e)
    {
        ForAll(t => _service!.StopAsync(t));
    }

    private void OnQueueTopClick(object? sender, EventArgs e)
    {
        MoveSelectedInQueue(QueueMove.Top);
    }

    private void OnQueueUpClick(object? sender, EventArgs e)
    {
        MoveSelectedInQueue(QueueMove.Up);
    }

    private void OnQueueDownClick(object? sender, EventArgs e)
    {
        MoveSelectedInQueue(QueueMove.Down);
    }

    private void OnQueueBottomClick(object? sender, EventArgs e)
    {
        MoveSelectedInQueue(QueueMove.Bottom);
    }

    private void OnSearchTextChanged(object? sender, EventArgs e)
    {
        RefreshList();
    }

    private void OnCheckUpdatesClick(object? sender, EventArgs e)
    {
        CheckForUpdatesAsync(true);
    }

    private void OnDataFolderClick(object? sender, EventArgs e)
    {
        OpenInExplorer(AppPaths.DataDirectory);
    }

    private void OnStatisticsClick(object? sender, EventArgs e)
    {
        if (_service is null)
        {
            return;
        }
        using var statistics = new StatisticsForm(_service);
        statistics.ShowDialog(this);
    }

    private void OnShowToolbarChanged(object? sender, EventArgs e)
    {
        _toolbar.Visible = _menuShowToolbar.Checked;
    }

    private void OnShowStatusChanged(object? sender, EventArgs e)
    {
        _status.Visible = _menuShowStatus.Checked;
    }

    private void OnShowSidebarChanged(object? sender, EventArgs e)
    {
        _mainSplit.Panel1Collapsed = !_menuShowSidebar.Checked;
    }

    private void OnShowDetailsChanged(object? sender, EventArgs e)
    {
        _rightSplit.Panel2Collapsed = !_menuShowDetails.Checked;
    }

    private void OnAboutClick(object? sender, EventArgs e)
    {
        MessageBox.Show(
            this,
            "sTorrent " + AppVersion.Full + "\n\n"
                + Tr.T("Простой и лёгкий торрент-клиент для Windows. Бесплатный, без рекламы.\n\n")
                + Tr.T("Движок: MonoTorrent (MIT). Установщик: Inno Setup.\n")
                + (_updater.IsInstalled ? "" : Tr.T("Запущена из папки сборки — обновления отключены.")),
            Tr.T("О программе"),
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
    }

    private void OnStatusDownClick(object? sender, EventArgs e)
    {
        ShowSpeedLimitMenu(true, Cursor.Position);
    }

    private void OnStatusUpClick(object? sender, EventArgs e)
    {
        ShowSpeedLimitMenu(false, Cursor.Position);
    }

    // ---------------------------------------------------------------
    //  Трей
    // ---------------------------------------------------------------

    private void SetupTray()
    {
        _tray.Icon = Icons.AppIcon(16);
        _tray.Visible = _settings.ShowTrayIcon;
        // A placeholder item makes the speed-limit submenus show their arrow; the real entries are
        // presumably filled in when a submenu opens.
        _trayDownLimit.DropDownItems.Add("…");
        _trayUpLimit.DropDownItems.Add("…");
    }

    private void OnTrayMouseClick(object? sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left && _settings.SingleClickTrayOpen)
        {
            ToggleFromTray();
        }
    }
}
