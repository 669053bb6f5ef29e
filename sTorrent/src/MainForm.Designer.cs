// Разметка главного окна: меню, панель кнопок, боковая панель, список торрентов,
// вкладки сведений, строка состояния, значок в трее и таймер обновления.

using sTorrent.Ui;

namespace sTorrent;

internal sealed partial class MainForm
{
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();

        // ---------------- Меню ----------------
        _menu = new MenuStrip { Name = "_menu" };
        _menuFile = new ToolStripMenuItem { Name = "_menuFile", Text = "&Файл" };
        _menuAddTorrent = new ToolStripMenuItem("Добавить торрент…", null, OnAddTorrentClick)
        {
            Name = "_menuAddTorrent",
            ShortcutKeys = Keys.Control | Keys.O,
        };
        _menuAddUrl = new ToolStripMenuItem("Добавить по ссылке…", null, OnAddUrlClick)
        {
            Name = "_menuAddUrl",
            ShortcutKeys = Keys.Control | Keys.U,
        };
        _menuCreateTorrent = new ToolStripMenuItem("Создать новый торрент…", null, OnCreateTorrentClick)
        {
            Name = "_menuCreateTorrent",
            ShortcutKeys = Keys.Control | Keys.N,
        };
        _menuFileSeparator = new ToolStripSeparator { Name = "_menuFileSeparator" };
        _menuExit = new ToolStripMenuItem("Выход", null, OnExitClick) { Name = "_menuExit" };

        _menuOptions = new ToolStripMenuItem { Name = "_menuOptions", Text = "&Настройки" };
        _menuSettings = new ToolStripMenuItem("Настройки программы…", null, OnSettingsClick)
        {
            Name = "_menuSettings",
            ShortcutKeys = Keys.Control | Keys.P,
        };
        _menuOptionsSeparator = new ToolStripSeparator { Name = "_menuOptionsSeparator" };

        _menuShowToolbar = new ToolStripMenuItem("Панель кнопок")
        {
            Name = "_menuShowToolbar",
            Checked = true,
            CheckOnClick = true,
        };
        _menuShowToolbar.CheckedChanged += OnShowToolbarChanged;
        _menuShowSidebar = new ToolStripMenuItem("Категории и метки")
        {
            Name = "_menuShowSidebar",
            Checked = true,
            CheckOnClick = true,
        };
        _menuShowSidebar.CheckedChanged += OnShowSidebarChanged;
        _menuShowDetails = new ToolStripMenuItem("Подробная информация")
        {
            Name = "_menuShowDetails",
            Checked = true,
            CheckOnClick = true,
        };
        _menuShowDetails.CheckedChanged += OnShowDetailsChanged;
        _menuShowStatus = new ToolStripMenuItem("Строка состояния")
        {
            Name = "_menuShowStatus",
            Checked = true,
            CheckOnClick = true,
        };
        _menuShowStatus.CheckedChanged += OnShowStatusChanged;

        _menuHelp = new ToolStripMenuItem { Name = "_menuHelp", Text = "&Справка" };
        _menuCheckUpdates = new ToolStripMenuItem("Проверить обновления…", null, OnCheckUpdatesClick)
        {
            Name = "_menuCheckUpdates",
        };
        _menuDataFolder = new ToolStripMenuItem("Папка с данными программы", null, OnDataFolderClick)
        {
            Name = "_menuDataFolder",
        };
        _menuStatistics = new ToolStripMenuItem("Статистика", null, OnStatisticsClick)
        {
            Name = "_menuStatistics",
        };
        _menuHelpSeparator = new ToolStripSeparator { Name = "_menuHelpSeparator" };
        _menuAbout = new ToolStripMenuItem("О программе", null, OnAboutClick) { Name = "_menuAbout" };

        _menuFile.DropDownItems.AddRange([
            _menuAddTorrent, _menuAddUrl, _menuCreateTorrent, _menuFileSeparator, _menuExit,
        ]);
        _menuOptions.DropDownItems.AddRange([
            _menuSettings, _menuOptionsSeparator,
            _menuShowToolbar, _menuShowSidebar, _menuShowDetails, _menuShowStatus,
        ]);
        _menuHelp.DropDownItems.AddRange([
            _menuCheckUpdates, _menuDataFolder, _menuStatistics, _menuHelpSeparator, _menuAbout,
        ]);
        _menu.Items.AddRange([_menuFile, _menuOptions, _menuHelp]);

        // ---------------- Панель кнопок ----------------
        _toolbar = new ToolStrip { Name = "_toolbar", GripStyle = ToolStripGripStyle.Hidden };
        _btnAdd = new ToolStripButton("Добавить", null, OnAddTorrentClick)
        {
            Name = "_btnAdd",
            ToolTipText = "Добавить торрент (Ctrl+O)",
            Margin = new Padding(1, 1, 1, 2),
        };
        _btnAddUrl = new ToolStripButton("Ссылка", null, OnAddUrlClick)
        {
            Name = "_btnAddUrl",
            ToolTipText = "Добавить по ссылке или magnet (Ctrl+U)",
            Margin = new Padding(1, 1, 1, 2),
        };
        _btnCreate = new ToolStripButton("Создать", null, OnCreateTorrentClick)
        {
            Name = "_btnCreate",
            ToolTipText = "Создать новый торрент (Ctrl+N)",
            Margin = new Padding(1, 1, 1, 2),
        };
        _toolbarSeparator1 = new ToolStripSeparator { Name = "_toolbarSeparator1" };
        _btnRemove = new ToolStripButton("Удалить", null, OnRemoveClick)
        {
            Name = "_btnRemove",
            ToolTipText = "Удалить торрент (Del)",
            Margin = new Padding(1, 1, 1, 2),
        };
        _toolbarSeparator2 = new ToolStripSeparator { Name = "_toolbarSeparator2" };
        _btnStart = new ToolStripButton("Запустить", null, OnStartClick)
        {
            Name = "_btnStart",
            ToolTipText = "Запустить",
            Margin = new Padding(1, 1, 1, 2),
        };
        _btnPause = new ToolStripButton("Пауза", null, OnPauseClick)
        {
            Name = "_btnPause",
            ToolTipText = "Пауза",
            Margin = new Padding(1, 1, 1, 2),
        };
        _btnStop = new ToolStripButton("Остановить", null, OnStopClick)
        {
            Name = "_btnStop",
            ToolTipText = "Остановить",
            Margin = new Padding(1, 1, 1, 2),
        };
        _toolbarSeparator3 = new ToolStripSeparator { Name = "_toolbarSeparator3" };
        _btnUp = new ToolStripButton("Вверх", null, OnQueueUpClick)
        {
            Name = "_btnUp",
            ToolTipText = "Вверх по очереди",
            Margin = new Padding(1, 1, 1, 2),
        };
        _btnDown = new ToolStripButton("Вниз", null, OnQueueDownClick)
        {
            Name = "_btnDown",
            ToolTipText = "Вниз по очереди",
            Margin = new Padding(1, 1, 1, 2),
        };
        _toolbarSeparator4 = new ToolStripSeparator { Name = "_toolbarSeparator4" };
        _btnSettings = new ToolStripButton("Настройки", null, OnSettingsClick)
        {
            Name = "_btnSettings",
            ToolTipText = "Настройки (Ctrl+P)",
            Margin = new Padding(1, 1, 1, 2),
        };
        _search = new ToolStripTextBox("_search")
        {
            ToolTipText = "Поиск по имени",
            Alignment = ToolStripItemAlignment.Right,
            Size = new Size(200, 25),
        };
        _search.TextChanged += OnSearchTextChanged;
        _searchLabel = new ToolStripLabel("Поиск:") { Name = "_searchLabel", Alignment = ToolStripItemAlignment.Right };

        _toolbar.Items.AddRange([
            _btnAdd, _btnAddUrl, _btnCreate, _toolbarSeparator1,
            _btnRemove, _toolbarSeparator2,
            _btnStart, _btnPause, _btnStop, _toolbarSeparator3,
            _btnUp, _btnDown, _toolbarSeparator4,
            _btnSettings, _search, _searchLabel,
        ]);
        _toolbar.Padding = new Padding(4, 2, 4, 2);

        // ---------------- Основная раскладка ----------------
        _mainSplit = new SplitContainer
        {
            Name = "_mainSplit",
            Dock = DockStyle.Fill,
            FixedPanel = FixedPanel.Panel1,
            Size = new Size(1134, 606),
            SplitterDistance = 200,
            TabStop = false,
        };

        // ---------------- Боковая панель ----------------
        _sidebar = new TreeView
        {
            Name = "_sidebar",
            Dock = DockStyle.Fill,
            HideSelection = false,
            ShowLines = false,
            FullRowSelect = true,
            ItemHeight = 22,
            BorderStyle = BorderStyle.None,
            AllowDrop = true, // перетаскивание торрентов на метки
        };
        _sidebar.AfterSelect += OnSidebarAfterSelect;
        _sidebar.AfterExpand += OnSidebarAfterExpand;
        _sidebar.AfterCollapse += OnSidebarAfterCollapse;
        _sidebar.NodeMouseClick += OnSidebarNodeMouseClick;
        _sidebar.DragEnter += OnSidebarDragOver;
        _sidebar.DragOver += OnSidebarDragOver;
        _sidebar.DragLeave += OnSidebarDragLeave;
        _sidebar.DragDrop += OnSidebarDragDrop;

        _sidebarMenu = new ContextMenuStrip(components) { Name = "_sidebarMenu" };
        _sidebarNewLabel = new ToolStripMenuItem("Новая метка…", null, OnSidebarNewLabelClick)
        {
            Name = "_sidebarNewLabel",
        };
        _sidebarNewChildLabel = new ToolStripMenuItem("Новая вложенная метка…", null,
            OnSidebarNewChildLabelClick) { Name = "_sidebarNewChildLabel" };
        _sidebarMenuSeparator = new ToolStripSeparator { Name = "_sidebarMenuSeparator" };
        _sidebarOpenFolder = new ToolStripMenuItem("Открыть папку метки", null,
            OnSidebarOpenFolderClick) { Name = "_sidebarOpenFolder" };
        _sidebarRemoveLabel = new ToolStripMenuItem("Удалить метку", null,
            OnSidebarRemoveLabelClick) { Name = "_sidebarRemoveLabel" };
        _sidebarMenu.Items.AddRange([
            _sidebarNewLabel,
            _sidebarNewChildLabel,
            _sidebarMenuSeparator,
            _sidebarOpenFolder,
            _sidebarRemoveLabel,
        ]);
        _sidebarMenu.Opening += OnSidebarMenuOpening;
        _sidebar.ContextMenuStrip = _sidebarMenu;

        // ---------------- Список и детали ----------------
        _rightSplit = new SplitContainer
        {
            Name = "_rightSplit",
            Dock = DockStyle.Fill,
            Orientation = Orientation.Horizontal,
            FixedPanel = FixedPanel.Panel2,
            Size = new Size(930, 606),
            SplitterDistance = 360,
            TabStop = false,
        };

        _list = new TorrentListView
        {
            Name = "_list",
            Dock = DockStyle.Fill,
            BorderStyle = BorderStyle.None,
            // AllowDrop — для добавления торрент-файлов перетаскиванием в окно.
            AllowDrop = true,
        };
        _list.SelectedIndexChanged += OnListSelectedIndexChanged;
        _list.DoubleClick += OnListDoubleClick;
        _list.ItemDrag += OnListItemDrag;
        _list.DragEnter += OnDragEnterFiles;
        _list.DragDrop += OnDragDropFiles;

        // Контекстное меню списка торрентов.
        _torrentMenu = new ContextMenuStrip(components) { Name = "_torrentMenu" };
        _tmOpenFolder = new ToolStripMenuItem("Открыть папку", null, OnOpenFolderClick)
        {
            Name = "_tmOpenFolder",
            ShortcutKeyDisplayString = "Enter",
        };
        _tmSeparator1 = new ToolStripSeparator { Name = "_tmSeparator1" };

        _tmStart = new ToolStripMenuItem("Запустить", null, OnStartClick) { Name = "_tmStart" };
        _tmForceStart = new ToolStripMenuItem("Принудительно", null, OnForceStartClick) { Name = "_tmForceStart" };
        _tmPause = new ToolStripMenuItem("Пауза", null, OnPauseClick) { Name = "_tmPause" };
        _tmStop = new ToolStripMenuItem("Остановить", null, OnStopClick) { Name = "_tmStop" };
        _tmSeparator2 = new ToolStripSeparator { Name = "_tmSeparator2" };

        _tmQueueTop = new ToolStripMenuItem("В начало очереди", null, OnQueueTopClick) { Name = "_tmQueueTop" };
        _tmQueueUp = new ToolStripMenuItem("Вверх по очереди", null, OnQueueUpClick) { Name = "_tmQueueUp" };
        _tmQueueDown = new ToolStripMenuItem("Вниз по очереди", null, OnQueueDownClick) { Name = "_tmQueueDown" };
        _tmQueueBottom = new ToolStripMenuItem("В конец очереди", null, OnQueueBottomClick) { Name = "_tmQueueBottom" };
        _tmQueue = new ToolStripMenuItem("Очередь") { Name = "_tmQueue", DropDownItems = { _tmQueueTop, _tmQueueUp, _tmQueueDown, _tmQueueBottom } };

        _tmRecheck = new ToolStripMenuItem("Проверить принудительно", null, OnRecheckClick) { Name = "_tmRecheck" };
        _tmSeparator3 = new ToolStripSeparator { Name = "_tmSeparator3" };

        _tmLabel = new ToolStripMenuItem("Метка") { Name = "_tmLabel" };
        _tmMoveToLabel = new ToolStripMenuItem("Переместить в папку метки", null, OnMoveToLabelClick) { Name = "_tmMoveToLabel" };
        _tmMoveTo = new ToolStripMenuItem("Переместить в…", null, OnMoveToClick) { Name = "_tmMoveTo" };
        _tmHide = new ToolStripMenuItem("Скрыть загрузки", null, OnHideClick) { Name = "_tmHide" };
        _tmSeparator4 = new ToolStripSeparator { Name = "_tmSeparator4" };

        _tmRemove = new ToolStripMenuItem("Удалить", null, OnRemoveClick) { Name = "_tmRemove", ShortcutKeyDisplayString = "Del" };
        _tmRemoveWithData = new ToolStripMenuItem("Удалить вместе с файлами", null, OnRemoveWithDataClick)
        {
            Name = "_tmRemoveWithData",
            ShortcutKeyDisplayString = "Shift+Del",
        };
        _tmSeparator5 = new ToolStripSeparator { Name = "_tmSeparator5" };

        _tmCopyMagnet = new ToolStripMenuItem("Копировать magnet-ссылку", null, OnCopyMagnetClick) { Name = "_tmCopyMagnet" };
        _tmSeparator6 = new ToolStripSeparator { Name = "_tmSeparator6" };

        _tmProperties = new ToolStripMenuItem("Свойства…", null, OnPropertiesClick) { Name = "_tmProperties" };

        _torrentMenu.Items.AddRange(
        [
            _tmOpenFolder,
            _tmSeparator1,
            _tmStart, _tmForceStart, _tmPause, _tmStop,
            _tmSeparator2,
            _tmQueue, _tmRecheck,
            _tmSeparator3,
            _tmLabel, _tmMoveToLabel, _tmMoveTo, _tmHide,
            _tmSeparator4,
            _tmRemove, _tmRemoveWithData,
            _tmSeparator5,
            _tmCopyMagnet,
            _tmSeparator6,
            _tmProperties,
        ]);
        _torrentMenu.Opening += OnTorrentMenuOpening;
        _list.ContextMenuStrip = _torrentMenu;

        // ---------------- Вкладки сведений ----------------
        _details = new TabControl { Name = "_details", Dock = DockStyle.Fill };
        _details.SelectedIndexChanged += OnDetailsTabChanged;

        _generalPage = new TabPage("Общее") { Name = "_generalPage", UseVisualStyleBackColor = true };

        _trackers = new ListView
        {
            Name = "_trackers",
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            HideSelection = false,
            BorderStyle = BorderStyle.None,
            UseCompatibleStateImageBehavior = false,
        };
        _colTrackerUrl = new ColumnHeader { Text = "Трекер", Width = 340 };
        _colTrackerStatus = new ColumnHeader { Text = "Статус", Width = 160 };
        _colTrackerNext = new ColumnHeader { Text = "Обновление", Width = 90, TextAlign = HorizontalAlignment.Center };
        _colTrackerSeeds = new ColumnHeader { Text = "Сиды", TextAlign = HorizontalAlignment.Center };
        _colTrackerPeers = new ColumnHeader { Text = "Пиры", TextAlign = HorizontalAlignment.Center };
        _colTrackerDownloaded = new ColumnHeader { Text = "Скачали", Width = 70, TextAlign = HorizontalAlignment.Center };
        _trackers.Columns.AddRange([
            _colTrackerUrl, _colTrackerStatus, _colTrackerNext,
            _colTrackerSeeds, _colTrackerPeers, _colTrackerDownloaded,
        ]);
        _trackersPage = new TabPage("Трекеры") { Name = "_trackersPage", UseVisualStyleBackColor = true, Controls = { _trackers } };

        _peers = new ListView
        {
            Name = "_peers",
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            HideSelection = false,
            BorderStyle = BorderStyle.None,
            UseCompatibleStateImageBehavior = false,
        };
        _colPeerIp = new ColumnHeader { Text = "IP", Width = 200 };
        _colPeerClient = new ColumnHeader { Text = "Клиент", Width = 160 };
        _colPeerFlags = new ColumnHeader { Text = "Флаги" };
        _colPeerPercent = new ColumnHeader { Text = "%", Width = 55, TextAlign = HorizontalAlignment.Center };
        _colPeerDown = new ColumnHeader { Text = "Загрузка", Width = 80, TextAlign = HorizontalAlignment.Center };
        _colPeerUp = new ColumnHeader { Text = "Отдача", Width = 80, TextAlign = HorizontalAlignment.Center };
        _colPeerDownloaded = new ColumnHeader { Text = "Скачано", Width = 80, TextAlign = HorizontalAlignment.Center };
        _colPeerUploaded = new ColumnHeader { Text = "Отдано", Width = 80, TextAlign = HorizontalAlignment.Center };
        _peers.Columns.AddRange([
            _colPeerIp, _colPeerClient, _colPeerFlags, _colPeerPercent,
            _colPeerDown, _colPeerUp, _colPeerDownloaded, _colPeerUploaded,
        ]);
        _peersPage = new TabPage("Пиры") { Name = "_peersPage", UseVisualStyleBackColor = true, Controls = { _peers } };

        _filesMenu = new ContextMenuStrip(components) { Name = "_filesMenu" };
        _fmOpen = new ToolStripMenuItem("Открыть", null, OnFilesDoubleClick) { Name = "_fmOpen" };
        _fmShowInFolder = new ToolStripMenuItem("Показать в папке", null, OnFileShowInFolderClick) { Name = "_fmShowInFolder" };
        _fmSeparator1 = new ToolStripSeparator { Name = "_fmSeparator1" };
        _fmHigh = new ToolStripMenuItem("Высокий приоритет", null, OnFilePriorityHighClick) { Name = "_fmHigh" };
        _fmNormal = new ToolStripMenuItem("Обычный приоритет", null, OnFilePriorityNormalClick) { Name = "_fmNormal" };
        _fmLow = new ToolStripMenuItem("Низкий приоритет", null, OnFilePriorityLowClick) { Name = "_fmLow" };
        _fmSeparator2 = new ToolStripSeparator { Name = "_fmSeparator2" };
        _fmSkip = new ToolStripMenuItem("Не загружать", null, OnFilePrioritySkipClick) { Name = "_fmSkip" };
        _filesMenu.Items.AddRange([
            _fmOpen, _fmShowInFolder,
            _fmSeparator1,
            _fmHigh, _fmNormal, _fmLow,
            _fmSeparator2,
            _fmSkip,
        ]);
        _filesMenu.Opening += OnFilesMenuOpening;

        _files = new FilesListView
        {
            Name = "_files",
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            HideSelection = false,
            BorderStyle = BorderStyle.None,
            UseCompatibleStateImageBehavior = false,
            ContextMenuStrip = _filesMenu,
        };
        _files.DoubleClick += OnFilesDoubleClick;
        _colFileName = new ColumnHeader { Text = "Имя", Width = 380 };
        _colFileSize = new ColumnHeader { Text = "Размер", Width = 80, TextAlign = HorizontalAlignment.Center };
        _colFileDone = new ColumnHeader { Text = "Готово", Width = 80, TextAlign = HorizontalAlignment.Center };
        _colFilePercent = new ColumnHeader { Text = "%", Width = 55, TextAlign = HorizontalAlignment.Center };
        _colFilePriority = new ColumnHeader { Text = "Приоритет", Width = 100 };
        _colFilePieces = new ColumnHeader { Text = "Части", Width = 180 };
        _files.Columns.AddRange([
            _colFileName, _colFileSize, _colFileDone,
            _colFilePercent, _colFilePriority, _colFilePieces,
        ]);
        _filesPage = new TabPage("Файлы") { Name = "_filesPage", UseVisualStyleBackColor = true, Controls = { _files } };

        _speedGraph = new SpeedGraph { Name = "_speedGraph", Dock = DockStyle.Fill };
        _speedPage = new TabPage("Скорость") { Name = "_speedPage", UseVisualStyleBackColor = true, Controls = { _speedGraph } };

        _log = new ListView
        {
            Name = "_log",
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            HideSelection = false,
            BorderStyle = BorderStyle.None,
            UseCompatibleStateImageBehavior = false,
        };
        _colLogTime = new ColumnHeader { Text = "Время", Width = 130 };
        _colLogMessage = new ColumnHeader { Text = "Сообщение", Width = 800 };
        _log.Columns.AddRange([_colLogTime, _colLogMessage]);
        _logPage = new TabPage("Журнал") { Name = "_logPage", UseVisualStyleBackColor = true, Controls = { _log } };

        _details.Controls.AddRange([
            _generalPage, _trackersPage, _peersPage, _filesPage, _speedPage, _logPage,
        ]);

        _rightSplit.Panel1.Controls.Add(_list);
        _rightSplit.Panel2.Controls.Add(_details);

        _mainSplit.Panel1.Controls.Add(_sidebar);
        _mainSplit.Panel2.Controls.Add(_rightSplit);

        // ---------------- Строка состояния ----------------
        _status = new StatusStrip { Name = "_status" };
        _statusInfo = new ToolStripStatusLabel { Name = "_statusInfo", Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        _statusUpdate = new ToolStripStatusLabel { Name = "_statusUpdate", IsLink = true, Visible = false, BorderSides = ToolStripStatusLabelBorderSides.Right };
        _statusUpdate.ToolTipText = "Щелчок — перезапустить sTorrent и установить обновление";
        _statusUpdate.Click += OnStatusUpdateClick;
        _statusMode = new ToolStripStatusLabel { Name = "_statusMode", Visible = false, ForeColor = Color.FromArgb(180, 60, 0), BorderSides = ToolStripStatusLabelBorderSides.Right };
        _statusDisk = new ToolStripStatusLabel { Name = "_statusDisk", Visible = false, ForeColor = Color.FromArgb(190, 30, 30), BorderSides = ToolStripStatusLabelBorderSides.Right };
        _statusDisk.ToolTipText = "Диск не успевает записывать скачанное — загрузка притормаживается.\r\nПомогает: другой (более быстрый) диск для загрузок, меньше одновременных загрузок\r\nили больший кэш (Настройки → Дополнительно → Кэширование).";
        _statusDht = new ToolStripStatusLabel { Name = "_statusDht", BorderSides = ToolStripStatusLabelBorderSides.Right };
        _statusDown = new ToolStripStatusLabel { Name = "_statusDown", BorderSides = ToolStripStatusLabelBorderSides.Right };
        _statusUp = new ToolStripStatusLabel { Name = "_statusUp", BorderSides = ToolStripStatusLabelBorderSides.Right };
        _statusDown.ToolTipText = "Щелчок — ограничение загрузки";
        _statusUp.ToolTipText = "Щелчок — ограничение отдачи";
        _statusDown.Click += OnStatusDownClick;
        _statusUp.Click += OnStatusUpClick;
        _status.Items.AddRange([_statusInfo, _statusUpdate, _statusMode, _statusDisk, _statusDht, _statusDown, _statusUp]);

        // ---------------- Иконка в трее ----------------
        _tray = new NotifyIcon(components)
        {
            Text = "sTorrent",
        };
        _tray.MouseClick += OnTrayMouseClick;
        _tray.MouseDoubleClick += OnTrayMouseDoubleClick;
        _tray.BalloonTipClicked += OnTrayBalloonClicked;

        _trayMenu = new ContextMenuStrip(components) { Name = "_trayMenu" };
        _trayOpen = new ToolStripMenuItem("Открыть sTorrent", null, OnTrayOpenClick)
        {
            Name = "_trayOpen",
            Font = new Font("Segoe UI", 9F, FontStyle.Bold),
        };
        _trayDownLimit = new ToolStripMenuItem("Ограничение загрузки") { Name = "_trayDownLimit" };
        _trayDownLimit.DropDownOpening += OnTrayDownLimitOpening;
        _trayUpLimit = new ToolStripMenuItem("Ограничение отдачи") { Name = "_trayUpLimit" };
        _trayUpLimit.DropDownOpening += OnTrayUpLimitOpening;
        _trayStartAll = new ToolStripMenuItem("Запустить все", null, OnStartAllClick) { Name = "_trayStartAll" };
        _trayStopAll = new ToolStripMenuItem("Остановить все", null, OnStopAllClick) { Name = "_trayStopAll" };
        _trayExit = new ToolStripMenuItem("Выход", null, OnExitClick) { Name = "_trayExit" };
        _traySeparator1 = new ToolStripSeparator { Name = "_traySeparator1" };
        _traySeparator2 = new ToolStripSeparator { Name = "_traySeparator2" };
        _traySeparator3 = new ToolStripSeparator { Name = "_traySeparator3" };
        _trayMenu.Items.AddRange([
            _trayOpen, _traySeparator1,
            _trayDownLimit, _trayUpLimit, _traySeparator2,
            _trayStartAll, _trayStopAll, _traySeparator3, _trayExit,
        ]);
        _tray.ContextMenuStrip = _trayMenu;

        // ---------------- Таймер обновления ----------------
        _timer = new System.Windows.Forms.Timer(components) { Interval = 1000 };
        _timer.Tick += OnTimerTick;

        // ---------------- Окно ----------------
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        Font = new Font("Segoe UI", 9F);
        Name = "MainForm";
        Text = "sTorrent";
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(1134, 681);
        MinimumSize = new Size(640, 400);
        AllowDrop = true;
        KeyPreview = true;
        MainMenuStrip = _menu;

        DragEnter += OnDragEnterFiles;
        DragDrop += OnDragDropFiles;

        Controls.Add(_mainSplit);
        Controls.Add(_toolbar);
        Controls.Add(_menu);
        Controls.Add(_status);
    }

    private System.ComponentModel.IContainer components = null!;
    private MenuStrip _menu;
    private ToolStripMenuItem _menuFile, _menuAddTorrent, _menuAddUrl, _menuCreateTorrent, _menuExit, _menuOptions, _menuSettings, _menuShowToolbar, _menuShowSidebar, _menuShowDetails, _menuShowStatus, _menuHelp, _menuCheckUpdates, _menuDataFolder, _menuStatistics, _menuAbout, _sidebarNewLabel, _sidebarNewChildLabel, _sidebarOpenFolder, _sidebarRemoveLabel, _tmOpenFolder, _tmStart, _tmForceStart, _tmPause, _tmStop, _tmQueueTop, _tmQueueUp, _tmQueueDown, _tmQueueBottom, _tmQueue, _tmRecheck, _tmLabel, _tmMoveToLabel, _tmMoveTo, _tmHide, _tmRemove, _tmRemoveWithData, _tmCopyMagnet, _tmProperties, _fmOpen, _fmShowInFolder, _fmHigh, _fmNormal, _fmLow, _fmSkip, _trayOpen, _trayDownLimit, _trayUpLimit, _trayStartAll, _trayStopAll, _trayExit;
    private ToolStripSeparator _menuFileSeparator, _menuOptionsSeparator, _menuHelpSeparator, _toolbarSeparator1, _toolbarSeparator2, _toolbarSeparator3, _toolbarSeparator4, _sidebarMenuSeparator, _tmSeparator1, _tmSeparator2, _tmSeparator3, _tmSeparator4, _tmSeparator5, _tmSeparator6, _fmSeparator1, _fmSeparator2, _traySeparator1, _traySeparator2, _traySeparator3;
    private ToolStrip _toolbar;
    private ToolStripButton _btnAdd, _btnAddUrl, _btnCreate, _btnRemove, _btnStart, _btnPause, _btnStop, _btnUp, _btnDown, _btnSettings;
    private ToolStripTextBox _search;
    private ToolStripLabel _searchLabel;
    private SplitContainer _mainSplit, _rightSplit;
    private TreeView _sidebar;
    private ContextMenuStrip _sidebarMenu, _torrentMenu, _filesMenu, _trayMenu;
    private TorrentListView _list;
    private TabControl _details;
    private TabPage _generalPage, _trackersPage, _peersPage, _filesPage, _speedPage, _logPage;
    private ListView _trackers, _peers, _log;
    private ColumnHeader _colTrackerUrl, _colTrackerStatus, _colTrackerNext, _colTrackerSeeds, _colTrackerPeers, _colTrackerDownloaded, _colPeerIp, _colPeerClient, _colPeerFlags, _colPeerPercent, _colPeerDown, _colPeerUp, _colPeerDownloaded, _colPeerUploaded, _colFileName, _colFileSize, _colFileDone, _colFilePercent, _colFilePriority, _colFilePieces, _colLogTime, _colLogMessage;
    private FilesListView _files;
    private SpeedGraph _speedGraph;
    private StatusStrip _status;
    private ToolStripStatusLabel _statusInfo, _statusUpdate, _statusMode, _statusDisk, _statusDht, _statusDown, _statusUp;
    private NotifyIcon _tray;
    private System.Windows.Forms.Timer _timer;

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }
}
