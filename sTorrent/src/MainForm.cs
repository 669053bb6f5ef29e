/*
 * Runs the main window's life cycle. The constructor builds the controls and leaves them disabled;
 * OnShown starts the engine asynchronously, wires its events, enables the UI and handles startup
 * arguments. A one-second timer ticks the service, checks for updates, blocks sleep and refreshes
 * the view. OnFormClosing either hides to the tray or cancels the first close, disposes the
 * service and then closes again. _service is the shared state: it is null before start and after
 * shutdown begins, and each handler here checks it.
 */
using System.Windows.Forms;
using sTorrent.Core;
using sTorrent.Updates;
using sTorrent.Ui;

namespace sTorrent
{
    /// <summary>
    /// Главное окно: меню, панель инструментов, таблица торрентов с вкладками деталей
    /// и укороченной панелью меток слева.
    /// </summary>
    internal sealed partial class MainForm : Form
    {
        private readonly Updater _updater = new();

        /// <summary>
        /// Ближайший момент проверки обновлений. По умолчанию MaxValue — проверка не запланирована.
        /// </summary>
        private DateTime _nextUpdateCheck = DateTime.MaxValue;

        // ------------------------------------------------------------- конструктор

        public MainForm(AppSettings settings, string[] startupArgs)
        {
            InitializeComponent();
            Ui.FormSetup.Apply(this);
            _settings = settings;

            // --minimized — от ярлыка автозагрузки.
            _startMinimized = settings.StartMinimized || startupArgs.Contains(WindowsIntegration.MinimizedArg);
            // The minimized flag is stripped from the arguments so that HandleExternalArgs only
            // sees files and links.
            _startupArgs = startupArgs.Where(a => a != WindowsIntegration.MinimizedArg).ToArray();

            Text = AppTitle;
            SetupIcons();
            BuildSidebar();
            // Before BuildDetails, which copies the log so far into the Log tab: what SetupUpdates
            // logs then reaches the tab too.
            SetupUpdates();
            BuildDetails();
            SetupTray();
            SetupColumnsMenu();
            RestoreWindowState();
            // The controls stay disabled until OnShown has a running service.
            SetUiEnabled(false);
            _statusInfo.Text = Tr.T("Запуск движка…");

            // The log is subscribed last, once the Log tab exists.
            Log.EntryAdded += OnLogEntry;
        }

        /// <summary>Иконки панелей, кнопок и пунктов меню — из общего набора.</summary>
        private void SetupIcons()
        {
            // Toolbar icons are 24 logical pixels scaled to the screen, so at 150% DPI they are 36
            // pixels.
            var size = LogicalToDeviceUnits(24);
            _toolbar.ImageScalingSize = new Size(size, size);

            static void set(ToolStripItem item, IconKind kind, int size) =>
                item.Image = Ui.Icons.Get(kind, size);

            set(_btnAdd, IconKind.Add, size);
            set(_btnAddUrl, IconKind.AddUrl, size);
            set(_btnCreate, IconKind.Create, size);
            set(_btnRemove, IconKind.Remove, size);
            set(_btnStart, IconKind.Start, size);
            set(_btnPause, IconKind.Pause, size);
            set(_btnStop, IconKind.Stop, size);
            set(_btnUp, IconKind.MoveUp, size);
            set(_btnDown, IconKind.MoveDown, size);
            set(_btnSettings, IconKind.Settings, size);
            _search.Size = new Size(LogicalToDeviceUnits(200), _search.Height);

            foreach (var (item, kind) in new (ToolStripMenuItem, IconKind)[]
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
                         (_trayStopAll, IconKind.Stop)
                     })
            {
                // Menu icons are requested at 16 pixels regardless of DPI.
                item.Image = Ui.Icons.Get(kind, 16);
            }
        }

        private void SetupTray()
        {
            _tray.Icon = Icons.AppIcon(16);
            // This follows the setting only; ApplyUiSettings later also shows the icon whenever
            // the window is hidden.
            _tray.Visible = _settings.ShowTrayIcon;
            // A placeholder item makes the speed-limit submenus show their arrow; the real entries
            // are filled in when a submenu opens.
            _trayDownLimit.DropDownItems.Add("…");
            _trayUpLimit.DropDownItems.Add("…");
        }

        private void OnTrayMouseClick(object? sender, MouseEventArgs e)
        {
            // A single left click toggles the window only when SingleClickTrayOpen is set.
            if (e.Button == MouseButtons.Left && _settings.SingleClickTrayOpen)
            {
                ToggleFromTray();
            }
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);

            try
            {
                // The engine starts after the window is shown, so the window is drawn with its
                // "starting" status while this awaits.
                _service = await TorrentService.StartAsync(_settings);
            }
            catch (Exception ex)
            {
                Log.Error(Tr.T("Не удалось запустить движок"), ex);
                MessageBox.Show(this, Tr.T("Не удалось запустить торрент-движок:\n") + ex.Message,
                                "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // _exiting stops the close from being turned into hide-to-tray. Because _service
                // is still null, closing takes the simple branch.
                _exiting = true;
                Close();
                return;
            }

            // Service events are subscribed only after the start has succeeded.
            _service.TorrentCompleted += OnTorrentCompleted;
            _service.ItemsChanged += RefreshAll;
            SetUiEnabled(true);

            // Состояние автозагрузки берём из системы.
            _settings.StartWithWindows = WindowsIntegration.IsAutostartEnabled();
            ApplyUiSettings();
            _statusInfo.Text = "";

            RefreshAll();
            _list.Focus();

            _timer.Start();

            // The window is hidden only after the UI is enabled and the timer is running.
            if (_startMinimized)
                HideToTray();

            CheckAssociations();
            // Arguments come after HideToTray; with startup true the window is raised again only
            // when arguments exist.
            HandleExternalArgs(_startupArgs, startup: true);

            ReportUnreadableFiles();
        }

        /// <summary>
        /// Сообщает о файлах данных, которые не удалось прочитать, и о сохранённых
        /// копиях повреждённых файлов.
        /// </summary>
        private void ReportUnreadableFiles()
        {
            foreach (var failure in JsonFile.TakeFailures())
            {
                var message = Tr.F(
                    "Не удалось прочитать файл «{0}»: он повреждён. Программа запущена с пустыми данными из этого файла.",
                    Path.GetFileName(failure.Path)) + "\n\n"
                    + (failure.BrokenCopy != null
                        ? Tr.F("Повреждённый файл сохранён как:\n{0}\nЕго можно восстановить вручную.", failure.BrokenCopy)
                        : Tr.F("Сохранить копию повреждённого файла не удалось: {0}", failure.Path));

                // Newlines are replaced so that the log entry stays on one line.
                Log.Warning(message.Replace("\n", " "));

                // До показа формы владелец — рабочий стол.
                MessageBox.Show(Visible ? this : null, message, "sTorrent",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The timer does not wait for the awaited work, so a tick can begin while an earlier one
        /// is still awaiting.
        /// </summary>
        private async void OnTimerTick(object? sender, EventArgs e) => await OnTimerAsync();

        private async Task OnTimerAsync()
        {
            if (_service == null)
                return;

            try
            {
                // A failed tick is only logged, and the update check, sleep handling and refresh
                // below still run.
                await _service.TickAsync(DateTime.Now);
            }
            catch (Exception ex)
            {
                Log.Error(Tr.T("Ошибка обработки очереди"), ex);
            }

            // _service is checked again because closing can clear it while the tick is awaiting.
            if (_service == null)
                return;

            MaybeCheckForUpdates();

            // Не даём компьютеру засыпать, пока идёт работа.
            // With PreventSleep off, false is passed, which releases any earlier block.
            WindowsIntegration.BlockSleep(_settings.PreventSleep && _service.Items.Any(i =>
                i.State is MonoTorrent.Client.TorrentState.Downloading or MonoTorrent.Client.TorrentState.Seeding
                    or MonoTorrent.Client.TorrentState.Hashing || i.IsMoving));

            RefreshAll();
        }

        private void CheckAssociations()
        {
            // Портативная сборка не должна перехватывать ассоциации .torrent/magnet у других программ.
            if (AppPaths.IsPortable || !_settings.CheckAssociationsOnStartup || WindowsIntegration.IsAssociated())
                return;

            // Yes registers both associations. No turns the prompt off and saves that. Cancel
            // changes nothing, so the question comes back on the next start.
            var answer = MessageBox.Show(this,
                Tr.T("sTorrent не является программой по умолчанию для .torrent-файлов и magnet-ссылок.\n\nСделать sTorrent программой по умолчанию?\n\n") +
                Tr.T("«Нет» — больше не спрашивать (включить проверку снова можно в «Настройки → Общие»)."),
                "sTorrent", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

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

        /// <summary>Применяет видимые из интерфейса настройки (читается при конфигурировании/старте).</summary>
        private void ApplyUiSettings()
        {
            // The icon is forced on while the window is hidden; without it, a hidden window could
            // not be brought back.
            _tray.Visible = _settings.ShowTrayIcon || !Visible;
            _list.AlternateRowColors = _settings.AlternateRowColors;
            _list.Invalidate();

            // With the speed shown in the title turned off, the plain title is restored here.
            if (!_settings.SpeedInTitle)
                Text = AppTitle;

            try
            {
                // Autostart is written only when the system state differs from the setting.
                if (WindowsIntegration.IsAutostartEnabled() != _settings.StartWithWindows)
                    WindowsIntegration.SetAutostart(_settings.StartWithWindows);
            }
            catch (Exception ex)
            {
                Log.Error(Tr.T("Не удалось изменить автозагрузку"), ex);
            }
        }

        // -------------------------------------------------------------- закрытие

        protected override async void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a user close that is not an explicit exit is turned into hiding to the tray.
            if (!_exiting && e.CloseReason == CloseReason.UserClosing && _settings.CloseToTray)
            {
                e.Cancel = true;
                HideToTray();
                return;
            }

            if (_service != null && e.CloseReason == CloseReason.UserClosing &&
                _settings.ConfirmExit && !_exitConfirmed)
            {
                if (MessageBox.Show(this, Tr.T("Выйти из sTorrent? Загрузки и раздачи будут остановлены."),
                                    "sTorrent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    // _exiting is reset so that a later user close goes through the tray check
                    // again.
                    _exiting = false;
                    return;
                }
            }

            _exitConfirmed = true;

            if (_service != null)
            {
                // Остановка движка асинхронна: закрытие отменяем, окно и иконку прячем,
                // а после освобождения сервиса закрываем окно повторно.
                e.Cancel = true;
                // The timer stops first so that no tick uses the service during shutdown.
                _timer.Stop();
                SaveWindowState();
                Hide();
                _tray.Visible = false;

                var service = _service;
                // _service is cleared before the await so that timer ticks and handlers see null.
                // The second Close then takes the else branch.
                _service = null;
                WindowsIntegration.BlockSleep(false);

                // A downloaded update is handed off before the engine is disposed.
                ApplyReadyUpdateOnExit();

                await service.DisposeAsync();
                // The second pass must not be turned into hide-to-tray; _exitConfirmed is already
                // true, so no prompt is shown again.
                _exiting = true;
                Close();
            }
            else
            {
                // This branch runs when the engine never started or has already been disposed, so
                // the form closes at once.
                SaveWindowState();
                _tray.Visible = false;
                base.OnFormClosing(e);
            }
        }
    }
}
