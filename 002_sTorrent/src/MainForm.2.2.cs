using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using sTorrent.Ui;

namespace sTorrent;

/// <summary>Главное окно: меню, панель кнопок, список загрузок, сведения о выбранной загрузке.</summary>
sealed partial class MainForm : Form
{
    /// <summary>
    /// Adds the fill-docked split first so the menu, toolbar and status bar dock around it.
    /// </summary>
    void InitializeComponent()
    {
        components = new Container();
        SuspendLayout();

        // ----- меню -----
        _menu = new MenuStrip();
        _menu.SuspendLayout();
        _menuFile = new ToolStripMenuItem("&Файл") { Name = "_menuFile", Size = new Size(48, 20) };
        _menuAddTorrent = new ToolStripMenuItem("Добавить торрент…", null, OnAddTorrentClick)
        {
            Name = "_menuAddTorrent", ShortcutKeys = Keys.Control | Keys.O, Size = new Size(240, 22)
        };
        _menuAddUrl = new ToolStripMenuItem("Добавить по ссылке…", null, OnAddUrlClick)
        {
            Name = "_menuAddUrl", ShortcutKeys = Keys.Control | Keys.U, Size = new Size(240, 22)
        };
        _menuCreateTorrent = new ToolStripMenuItem("Создать новый торрент…", null, OnCreateTorrentClick)
        {
            Name = "_menuCreateTorrent", ShortcutKeys = Keys.Control | Keys.N, Size = new Size(240, 22)
        };
        _menuFileSeparator = new ToolStripSeparator { Name = "_menuFileSeparator", Size = new Size(237, 6) };
        _menuExit = new ToolStripMenuItem("Выход", null, OnExitClick) { Name = "_menuExit", Size = new Size(240, 22) };
        _menuFile.DropDownItems.AddRange(new ToolStripItem[]
        {
            _menuAddTorrent, _menuAddUrl, _menuCreateTorrent, _menuFileSeparator, _menuExit
        });

        _menuOptions = new ToolStripMenuItem("&Настройки") { Name = "_menuOptions", Size = new Size(79, 20) };
        _menuSettings = new ToolStripMenuItem("Настройки программы…", null, OnSettingsClick)
        {
            Name = "_menuSettings", ShortcutKeys = Keys.Control | Keys.P, Size = new Size(250, 22)
        };
        _menuShowToolbar = new ToolStripMenuItem("Панель кнопок")
        {
            Checked = true, CheckOnClick = true, CheckState = CheckState.Checked,
            Name = "_menuShowToolbar", Size = new Size(250, 22)
        };
        _menuShowToolbar.CheckedChanged += OnShowToolbarChanged;
        _menuShowSidebar = new ToolStripMenuItem("Категории и метки")
        {
            Checked = true, CheckOnClick = true, CheckState = CheckState.Checked,
            Name = "_menuShowSidebar", Size = new Size(250, 22)
        };
        _menuShowSidebar.CheckedChanged += OnShowSidebarChanged;
        _menuShowDetails = new ToolStripMenuItem("Подробная информация")
        {
            Checked = true, CheckOnClick = true, CheckState = CheckState.Checked,
            Name = "_menuShowDetails", Size = new Size(250, 22)
        };
        _menuShowDetails.CheckedChanged += OnShowDetailsChanged;
        _menuShowStatus = new ToolStripMenuItem("Строка состояния")
        {
            Checked = true, CheckOnClick = true, CheckState = CheckState.Checked,
            Name = "_menuShowStatus", Size = new Size(250, 22)
        };
        _menuShowStatus.CheckedChanged += OnShowStatusChanged;
        _menuOptionsSeparator = new ToolStripSeparator { Name = "_menuOptionsSeparator", Size = new Size(247, 6) };
        _menuOptions.DropDownItems.AddRange(new ToolStripItem[]
        {
            _menuSettings, _menuOptionsSeparator,
            _menuShowToolbar, _menuShowSidebar, _menuShowDetails, _menuShowStatus
        });

        _menuHelp = new ToolStripMenuItem("&Справка") { Name = "_menuHelp", Size = new Size(65, 20) };
        _menuCheckUpdates = new ToolStripMenuItem("Проверить обновления…", null, OnCheckUpdatesClick)
        {
            Name = "_menuCheckUpdates", Size = new Size(240, 22)
        };
        _menuDataFolder = new ToolStripMenuItem("Папка с данными программы", null, OnDataFolderClick)
        {
            Name = "_menuDataFolder", Size = new Size(240, 22)
        };
        _menuStatistics = new ToolStripMenuItem("Статистика", null, OnStatisticsClick)
        {
            Name = "_menuStatistics", Size = new Size(240, 22)
        };
        _menuHelpSeparator = new ToolStripSeparator { Name = "_menuHelpSeparator", Size = new Size(237, 6) };
        _menuAbout = new ToolStripMenuItem("О программе", null, OnAboutClick) { Name = "_menuAbout", Size = new Size(240, 22) };
        _menuHelp.DropDownItems.AddRange(new ToolStripItem[]
        {
            _menuCheckUpdates, _menuDataFolder, _menuStatistics, _menuHelpSeparator, _menuAbout
        });

        _menu.Items.AddRange(new ToolStripItem[] { _menuFile, _menuOptions, _menuHelp });
        _menu.Location = new Point(0, 0);
        _menu.Name = "_menu";
        _menu.Size = new Size(1134, 24);
        _menu.TabIndex = 3;

        // ----- панель кнопок -----
        _toolbar = new ToolStrip
        {
            GripStyle = ToolStripGripStyle.Hidden,
            Padding = new Padding(4, 2, 4, 2)
        };
        _toolbar.SuspendLayout();
        _btnAdd = new ToolStripButton("Добавить", null, OnAddTorrentClick)
        {
            ToolTipText = "Добавить торрент (Ctrl+O)", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnAdd", Size = new Size(64, 22)
        };
        _btnAddUrl = new ToolStripButton("Ссылка", null, OnAddUrlClick)
        {
            ToolTipText = "Добавить по ссылке или magnet (Ctrl+U)", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnAddUrl", Size = new Size(55, 22)
        };
        _btnCreate = new ToolStripButton("Создать", null, OnCreateTorrentClick)
        {
            ToolTipText = "Создать новый торрент (Ctrl+N)", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnCreate", Size = new Size(55, 22)
        };
        _toolbarSeparator1 = new ToolStripSeparator { Name = "_toolbarSeparator1", Size = new Size(6, 25) };
        _btnRemove = new ToolStripButton("Удалить", null, OnRemoveClick)
        {
            ToolTipText = "Удалить торрент (Del)", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnRemove", Size = new Size(55, 22)
        };
        _toolbarSeparator2 = new ToolStripSeparator { Name = "_toolbarSeparator2", Size = new Size(6, 25) };
        _btnStart = new ToolStripButton("Запустить", null, OnStartClick)
        {
            ToolTipText = "Запустить", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnStart", Size = new Size(64, 22)
        };
        _btnPause = new ToolStripButton("Пауза", null, OnPauseClick)
        {
            ToolTipText = "Пауза", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnPause", Size = new Size(44, 22)
        };
        _btnStop = new ToolStripButton("Остановить", null, OnStopClick)
        {
            ToolTipText = "Остановить", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnStop", Size = new Size(72, 22)
        };
        _toolbarSeparator3 = new ToolStripSeparator { Name = "_toolbarSeparator3", Size = new Size(6, 25) };
        _btnUp = new ToolStripButton("Вверх", null, OnQueueUpClick)
        {
            ToolTipText = "Вверх по очереди", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnUp", Size = new Size(45, 22)
        };
        _btnDown = new ToolStripButton("Вниз", null, OnQueueDownClick)
        {
            ToolTipText = "Вниз по очереди", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnDown", Size = new Size(38, 22)
        };
        _toolbarSeparator4 = new ToolStripSeparator { Name = "_toolbarSeparator4", Size = new Size(6, 25) };
        _btnSettings = new ToolStripButton("Настройки", null, OnSettingsClick)
        {
            ToolTipText = "Настройки (Ctrl+P)", Margin = new Padding(1, 1, 1, 2),
            Name = "_btnSettings", Size = new Size(71, 22)
        };
        _search = new ToolStripTextBox
        {
            Alignment = ToolStripItemAlignment.Right,
            Name = "_search", Size = new Size(200, 25),
            ToolTipText = "Поиск по имени"
        };
        _search.TextChanged += OnSearchTextChanged;
        _searchLabel = new ToolStripLabel("Поиск:")
        {
            Alignment = ToolStripItemAlignment.Right,
            Name = "_searchLabel", Size = new Size(45, 22)
        };
        _toolbar.Items.AddRange(new ToolStripItem[]
        {
            _btnAdd, _btnAddUrl, _btnCreate, _toolbarSeparator1, _btnRemove, _toolbarSeparator2,
            _btnStart, _btnPause, _btnStop, _toolbarSeparator3, _btnUp, _btnDown,
            _toolbarSeparator4, _btnSettings, _search, _searchLabel
        });
        _toolbar.Location = new Point(0, 24);
        _toolbar.Name = "_toolbar";
        _toolbar.Size = new Size(1134, 29);
        _toolbar.TabIndex = 2;

        // ----- раскладка -----
        _mainSplit = new SplitContainer
        {
            Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1,
            Location = new Point(0, 53), Name = "_mainSplit", Size = new Size(1134, 606),
            SplitterDistance = 200, TabIndex = 1, TabStop = false
        };
        ((ISupportInitialize)_mainSplit).BeginInit();
        _mainSplit.Panel1.SuspendLayout();
        _mainSplit.Panel2.SuspendLayout();
        _mainSplit.SuspendLayout();
        _mainSplit.Panel1.Controls.Add(_sidebar = new TreeView
        {
            Dock = DockStyle.Fill, AllowDrop = true, HideSelection = false,
            FullRowSelect = true, ShowLines = false, ItemHeight = 22,
            BorderStyle = BorderStyle.None,
            Location = new Point(0, 0), Name = "_sidebar", Size = new Size(200, 606), TabIndex = 0,
            ContextMenuStrip = _sidebarMenu = new ContextMenuStrip(components)
        });
        _sidebarMenu.SuspendLayout();
        _sidebar.AfterCollapse += OnSidebarAfterCollapse;
        _sidebar.AfterExpand += OnSidebarAfterExpand;
        _sidebar.AfterSelect += OnSidebarAfterSelect;
        _sidebar.NodeMouseClick += OnSidebarNodeMouseClick;
        _sidebar.DragDrop += OnSidebarDragDrop;
        _sidebar.DragEnter += OnSidebarDragOver;
        _sidebar.DragOver += OnSidebarDragOver;
        _sidebar.DragLeave += OnSidebarDragLeave;
        _sidebarNewLabel = new ToolStripMenuItem("Новая метка…", null, OnSidebarNewLabelClick)
        {
            Name = "_sidebarNewLabel", Size = new Size(229, 22)
        };
        _sidebarNewChildLabel = new ToolStripMenuItem("Новая вложенная метка…", null, OnSidebarNewChildLabelClick)
        {
            Name = "_sidebarNewChildLabel", Size = new Size(229, 22)
        };
        _sidebarMenuSeparator = new ToolStripSeparator { Name = "_sidebarMenuSeparator", Size = new Size(226, 6) };
        _sidebarOpenFolder = new ToolStripMenuItem("Открыть папку метки", null, OnSidebarOpenFolderClick)
        {
            Name = "_sidebarOpenFolder", Size = new Size(229, 22)
        };
        _sidebarRemoveLabel = new ToolStripMenuItem("Удалить метку", null, OnSidebarRemoveLabelClick)
        {
            Name = "_sidebarRemoveLabel", Size = new Size(229, 22)
        };
        _sidebarMenu.Items.AddRange(new ToolStripItem[]
        {
            _sidebarNewLabel, _sidebarNewChildLabel, _sidebarMenuSeparator,
            _sidebarOpenFolder, _sidebarRemoveLabel
        });
        _sidebarMenu.Name = "_sidebarMenu";
        _sidebarMenu.Size = new Size(230, 98);
        _sidebarMenu.Opening += OnSidebarMenuOpening;
        _rightSplit = new SplitContainer
        {
            Dock = DockStyle.Fill, Orientation = Orientation.Horizontal,
            FixedPanel = FixedPanel.Panel2, TabStop = false,
            Location = new Point(0, 0), Name = "_rightSplit", Size = new Size(930, 606),
            SplitterDistance = 360, TabIndex = 0
        };
        ((ISupportInitialize)_rightSplit).BeginInit();
        _rightSplit.Panel1.SuspendLayout();
        _rightSplit.Panel2.SuspendLayout();
        _rightSplit.SuspendLayout();
        _rightSplit.Panel1.Controls.Add(_list = new TorrentListView
        {
            Dock = DockStyle.Fill, AllowDrop = true,
            Location = new Point(0, 0), Name = "_list", Size = new Size(930, 360), TabIndex = 0,
            BorderStyle = BorderStyle.None, ContextMenuStrip = _torrentMenu = new ContextMenuStrip(components)
        });
        _torrentMenu.SuspendLayout();
        _list.ItemDrag += OnListItemDrag;
        _list.SelectedIndexChanged += OnListSelectedIndexChanged;
        _list.DragDrop += OnDragDropFiles;
        _list.DragEnter += OnDragEnterFiles;
        _list.DoubleClick += OnListDoubleClick;
        _tmOpenFolder = new ToolStripMenuItem("Открыть папку", null, OnOpenFolderClick)
        {
            Name = "_tmOpenFolder", ShortcutKeyDisplayString = "Enter", Size = new Size(259, 22)
        };
        _tmSeparator1 = new ToolStripSeparator { Name = "_tmSeparator1", Size = new Size(256, 6) };
        _tmStart = new ToolStripMenuItem("Запустить", null, OnStartClick) { Name = "_tmStart", Size = new Size(259, 22) };
        _tmForceStart = new ToolStripMenuItem("Принудительно", null, OnForceStartClick) { Name = "_tmForceStart", Size = new Size(259, 22) };
        _tmPause = new ToolStripMenuItem("Пауза", null, OnPauseClick) { Name = "_tmPause", Size = new Size(259, 22) };
        _tmStop = new ToolStripMenuItem("Остановить", null, OnStopClick) { Name = "_tmStop", Size = new Size(259, 22) };
        _tmSeparator2 = new ToolStripSeparator { Name = "_tmSeparator2", Size = new Size(256, 6) };
        _tmQueue = new ToolStripMenuItem("Очередь") { Name = "_tmQueue", Size = new Size(259, 22) };
        _tmQueueTop = new ToolStripMenuItem("В начало очереди", null, OnQueueTopClick) { Name = "_tmQueueTop", Size = new Size(190, 22) };
        _tmQueueUp = new ToolStripMenuItem("Вверх по очереди", null, OnQueueUpClick) { Name = "_tmQueueUp", Size = new Size(190, 22) };
        _tmQueueDown = new ToolStripMenuItem("Вниз по очереди", null, OnQueueDownClick) { Name = "_tmQueueDown", Size = new Size(190, 22) };
        _tmQueueBottom = new ToolStripMenuItem("В конец очереди", null, OnQueueBottomClick) { Name = "_tmQueueBottom", Size = new Size(190, 22) };
        _tmQueue.DropDownItems.AddRange(new ToolStripItem[]
        {
            _tmQueueTop, _tmQueueUp, _tmQueueDown, _tmQueueBottom
        });
        _tmRecheck = new ToolStripMenuItem("Проверить принудительно", null, OnRecheckClick) { Name = "_tmRecheck", Size = new Size(259, 22) };
        _tmSeparator3 = new ToolStripSeparator { Name = "_tmSeparator3", Size = new Size(256, 6) };
        _tmLabel = new ToolStripMenuItem("Метка") { Name = "_tmLabel", Size = new Size(259, 22) };
        _tmMoveToLabel = new ToolStripMenuItem("Переместить в папку метки", null, OnMoveToLabelClick) { Name = "_tmMoveToLabel", Size = new Size(259, 22) };
        _tmMoveTo = new ToolStripMenuItem("Переместить в…", null, OnMoveToClick) { Name = "_tmMoveTo", Size = new Size(259, 22) };
        _tmSeparator4 = new ToolStripSeparator { Name = "_tmSeparator4", Size = new Size(256, 6) };
        _tmRemove = new ToolStripMenuItem("Удалить", null, OnRemoveClick)
        {
            Name = "_tmRemove", ShortcutKeyDisplayString = "Del", Size = new Size(259, 22)
        };
        _tmRemoveWithData = new ToolStripMenuItem("Удалить вместе с файлами", null, OnRemoveWithDataClick)
        {
            Name = "_tmRemoveWithData", ShortcutKeyDisplayString = "Shift+Del", Size = new Size(259, 22)
        };
        _tmSeparator5 = new ToolStripSeparator { Name = "_tmSeparator5", Size = new Size(256, 6) };
        _tmCopyMagnet = new ToolStripMenuItem("Копировать magnet-ссылку", null, OnCopyMagnetClick) { Name = "_tmCopyMagnet", Size = new Size(259, 22) };
        _tmSeparator6 = new ToolStripSeparator { Name = "_tmSeparator6", Size = new Size(256, 6) };
        _tmProperties = new ToolStripMenuItem("Свойства…", null, OnPropertiesClick) { Name = "_tmProperties", Size = new Size(259, 22) };
        _torrentMenu.Items.AddRange(new ToolStripItem[]
        {
            _tmOpenFolder, _tmSeparator1, _tmStart, _tmForceStart, _tmPause, _tmStop,
            _tmSeparator2, _tmQueue, _tmRecheck, _tmSeparator3,
            _tmLabel, _tmMoveToLabel, _tmMoveTo, _tmSeparator4, _tmRemove, _tmRemoveWithData,
            _tmSeparator5, _tmCopyMagnet, _tmSeparator6, _tmProperties
        });
        _torrentMenu.Name = "_torrentMenu";
        _torrentMenu.Size = new Size(260, 370);
        _torrentMenu.Opening += OnTorrentMenuOpening;
        _files = new FilesListView
        {
            Dock = DockStyle.Fill, FullRowSelect = true, HideSelection = false,
            Location = new Point(0, 0), Name = "_files", Size = new Size(922, 214), TabIndex = 0,
            UseCompatibleStateImageBehavior = false, View = View.Details,
            BorderStyle = BorderStyle.None, ContextMenuStrip = _filesMenu = new ContextMenuStrip(components)
        };
        _filesMenu.SuspendLayout();
        _mainSplit.Panel2.Controls.Add(_rightSplit);

        _details = new TabControl
        {
            Dock = DockStyle.Fill, Location = new Point(0, 0), Name = "_details",
            Size = new Size(930, 242), TabIndex = 0
        };
        _details.SuspendLayout();
        _details.SelectedIndexChanged += OnDetailsTabChanged;
        _rightSplit.Panel2.Controls.Add(_details);
        _generalPage = new TabPage("Общее")
        {
            Location = new Point(4, 24), Name = "_generalPage", Size = new Size(922, 214),
            TabIndex = 0, UseVisualStyleBackColor = true
        };
        _trackersPage = new TabPage("Трекеры")
        {
            Location = new Point(4, 24), Name = "_trackersPage", Size = new Size(922, 214),
            TabIndex = 1, UseVisualStyleBackColor = true
        };
        _trackersPage.SuspendLayout();
        _trackers = new ListView
        {
            Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false,
            Location = new Point(0, 0), Name = "_trackers", Size = new Size(922, 214), TabIndex = 0,
            UseCompatibleStateImageBehavior = false,
            BorderStyle = BorderStyle.None
        };
        _colTrackerUrl = new ColumnHeader { Text = "Трекер", Width = 340 };
        _colTrackerStatus = new ColumnHeader { Text = "Статус", Width = 160 };
        _colTrackerNext = new ColumnHeader
        {
            Text = "Обновление", TextAlign = HorizontalAlignment.Right, Width = 90
        };
        _colTrackerSeeds = new ColumnHeader { Text = "Сиды", TextAlign = HorizontalAlignment.Right };
        _colTrackerPeers = new ColumnHeader { Text = "Пиры", TextAlign = HorizontalAlignment.Right };
        _colTrackerDownloaded = new ColumnHeader
        {
            Text = "Скачали", TextAlign = HorizontalAlignment.Right, Width = 70
        };
        _trackers.Columns.AddRange(new[]
        {
            _colTrackerUrl, _colTrackerStatus, _colTrackerNext, _colTrackerSeeds, _colTrackerPeers, _colTrackerDownloaded
        });
        _trackersPage.Controls.Add(_trackers);

        _peersPage = new TabPage("Пиры")
        {
            Location = new Point(4, 24), Name = "_peersPage", Size = new Size(922, 214),
            TabIndex = 2, UseVisualStyleBackColor = true
        };
        _peersPage.SuspendLayout();
        _peers = new ListView
        {
            Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false,
            Location = new Point(0, 0), Name = "_peers", Size = new Size(922, 214), TabIndex = 0,
            UseCompatibleStateImageBehavior = false,
            BorderStyle = BorderStyle.None
        };
        _colPeerIp = new ColumnHeader { Text = "IP", Width = 200 };
        _colPeerClient = new ColumnHeader { Text = "Клиент", Width = 160 };
        _colPeerFlags = new ColumnHeader { Text = "Флаги" };
        _colPeerPercent = new ColumnHeader { Text = "%", TextAlign = HorizontalAlignment.Right, Width = 55 };
        _colPeerDown = new ColumnHeader { Text = "Загрузка", TextAlign = HorizontalAlignment.Right, Width = 80 };
        _colPeerUp = new ColumnHeader { Text = "Отдача", TextAlign = HorizontalAlignment.Right, Width = 80 };
        _colPeerDownloaded = new ColumnHeader { Text = "Скачано", TextAlign = HorizontalAlignment.Right, Width = 80 };
        _colPeerUploaded = new ColumnHeader { Text = "Отдано", TextAlign = HorizontalAlignment.Right, Width = 80 };
        _peers.Columns.AddRange(new[]
        {
            _colPeerIp, _colPeerClient, _colPeerFlags, _colPeerPercent,
            _colPeerDown, _colPeerUp, _colPeerDownloaded, _colPeerUploaded
        });
        _peersPage.Controls.Add(_peers);

        _filesPage = new TabPage("Файлы")
        {
            Location = new Point(4, 24), Name = "_filesPage", Size = new Size(922, 214),
            TabIndex = 3, UseVisualStyleBackColor = true
        };
        _filesPage.SuspendLayout();
        _colFileName = new ColumnHeader { Text = "Имя", Width = 380 };
        _colFileSize = new ColumnHeader { Text = "Размер", TextAlign = HorizontalAlignment.Right, Width = 80 };
        _colFileDone = new ColumnHeader { Text = "Готово", TextAlign = HorizontalAlignment.Right, Width = 80 };
        _colFilePercent = new ColumnHeader { Text = "%", TextAlign = HorizontalAlignment.Right, Width = 55 };
        _colFilePriority = new ColumnHeader { Text = "Приоритет", Width = 100 };
        _colFilePieces = new ColumnHeader { Text = "Части", Width = 180 };
        _files.Columns.AddRange(new[]
        {
            _colFileName, _colFileSize, _colFileDone, _colFilePercent, _colFilePriority, _colFilePieces
        });
        _files.DoubleClick += OnFilesDoubleClick;
        // Меню файла повторяет то, что знает клиент torrent-файла: запуск, показ и приоритет.
        _fmOpen = new ToolStripMenuItem("Открыть", null, OnFilesDoubleClick) { Name = "_fmOpen", Size = new Size(199, 22) };
        _fmShowInFolder = new ToolStripMenuItem("Показать в папке", null, OnFileShowInFolderClick) { Name = "_fmShowInFolder", Size = new Size(199, 22) };
        _fmSeparator1 = new ToolStripSeparator { Name = "_fmSeparator1", Size = new Size(196, 6) };
        _fmHigh = new ToolStripMenuItem("Высокий приоритет", null, OnFilePriorityHighClick) { Name = "_fmHigh", Size = new Size(199, 22) };
        _fmNormal = new ToolStripMenuItem("Обычный приоритет", null, OnFilePriorityNormalClick) { Name = "_fmNormal", Size = new Size(199, 22) };
        _fmLow = new ToolStripMenuItem("Низкий приоритет", null, OnFilePriorityLowClick) { Name = "_fmLow", Size = new Size(199, 22) };
        _fmSeparator2 = new ToolStripSeparator { Name = "_fmSeparator2", Size = new Size(196, 6) };
        _fmSkip = new ToolStripMenuItem("Не загружать", null, OnFilePrioritySkipClick) { Name = "_fmSkip", Size = new Size(199, 22) };
        _filesMenu.Items.AddRange(new ToolStripItem[]
        {
            _fmOpen, _fmShowInFolder, _fmSeparator1, _fmHigh, _fmNormal, _fmLow, _fmSeparator2, _fmSkip
        });
        _filesMenu.Name = "_filesMenu";
        _filesMenu.Size = new Size(200, 148);
        _filesMenu.Opening += OnFilesMenuOpening;
        _filesPage.Controls.Add(_files);

        _speedPage = new TabPage("Скорость")
        {
            Location = new Point(4, 24), Name = "_speedPage", Size = new Size(922, 214),
            TabIndex = 4, UseVisualStyleBackColor = true
        };
        _speedPage.SuspendLayout();
        _speedGraph = new SpeedGraph
        {
            Dock = DockStyle.Fill, Location = new Point(0, 0), Name = "_speedGraph",
            Size = new Size(922, 214), TabIndex = 0
        };
        _speedPage.Controls.Add(_speedGraph);

        _logPage = new TabPage("Журнал")
        {
            Location = new Point(4, 24), Name = "_logPage", Size = new Size(922, 214),
            TabIndex = 5, UseVisualStyleBackColor = true
        };
        _logPage.SuspendLayout();
        _log = new ListView
        {
            Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false,
            Location = new Point(0, 0), Name = "_log", Size = new Size(922, 214), TabIndex = 0,
            UseCompatibleStateImageBehavior = false,
            BorderStyle = BorderStyle.None
        };
        _colLogTime = new ColumnHeader { Text = "Время", Width = 130 };
        _colLogMessage = new ColumnHeader { Text = "Сообщение", Width = 800 };
        _log.Columns.AddRange(new[] { _colLogTime, _colLogMessage });
        _logPage.Controls.Add(_log);
        _details.TabPages.AddRange(new[] { _generalPage, _trackersPage, _peersPage, _filesPage, _speedPage, _logPage });
        _details.SelectedIndex = 0;

        // ----- строка состояния -----
        _status = new StatusStrip();
        _status.SuspendLayout();
        _statusInfo = new ToolStripStatusLabel
        {
            Name = "_statusInfo", Size = new Size(1119, 17),
            Spring = true, TextAlign = ContentAlignment.MiddleLeft
        };
        _statusUpdate = new ToolStripStatusLabel
        {
            BorderSides = ToolStripStatusLabelBorderSides.Right,
            IsLink = true, Visible = false,
            Name = "_statusUpdate", Size = new Size(4, 17),
            ToolTipText = "Щелчок — перезапустить sTorrent и установить обновление"
        }; _statusUpdate.Click += OnStatusUpdateClick;
        _statusMode = new ToolStripStatusLabel
        {
            BorderSides = ToolStripStatusLabelBorderSides.Right,
            Name = "_statusMode", Size = new Size(4, 17),
            ForeColor = Color.FromArgb(0xB4, 0x3C, 0x00), Visible = false
        };
        _statusDisk = new ToolStripStatusLabel
        {
            BorderSides = ToolStripStatusLabelBorderSides.Right,
            Name = "_statusDisk", Size = new Size(4, 17),
            ForeColor = Color.FromArgb(0xBE, 0x1E, 0x1E), Visible = false,
            ToolTipText = "Диск не успевает записывать скачанное — загрузка притормаживается.\r\n" +
                          "Помогает: другой (более быстрый) диск для загрузок, меньше одновременных загрузок\r\n" +
                          "или больший кэш (Настройки → Дополнительно → Кэширование)."
        };
        _statusDht = new ToolStripStatusLabel
        {
            BorderSides = ToolStripStatusLabelBorderSides.Right,
            Name = "_statusDht", Size = new Size(4, 17)
        };
        _statusDown = new ToolStripStatusLabel
        {
            BorderSides = ToolStripStatusLabelBorderSides.Right,
            Name = "_statusDown", Size = new Size(4, 17),
            ToolTipText = "Щелчок — ограничение загрузки"
        }; _statusDown.Click += OnStatusDownClick;
        _statusUp = new ToolStripStatusLabel
        {
            BorderSides = ToolStripStatusLabelBorderSides.Right,
            Name = "_statusUp", Size = new Size(4, 17),
            ToolTipText = "Щелчок — ограничение отдачи"
        }; _statusUp.Click += OnStatusUpClick;
        _status.Items.AddRange(new ToolStripItem[]
        {
            _statusInfo, _statusUpdate, _statusMode, _statusDisk, _statusDht, _statusDown, _statusUp
        });
        _status.Location = new Point(0, 659);
        _status.Name = "_status";
        _status.Size = new Size(1134, 22);
        _status.TabIndex = 4;

        // ----- трей -----
        _tray = new NotifyIcon(components)
        {
            ContextMenuStrip = _trayMenu = new ContextMenuStrip(components),
            Text = "sTorrent"
        };
        _trayMenu.SuspendLayout();
        _tray.BalloonTipClicked += OnTrayBalloonClicked;
        _tray.MouseClick += OnTrayMouseClick;
        _tray.MouseDoubleClick += OnTrayMouseDoubleClick;
        _trayOpen = new ToolStripMenuItem("Открыть sTorrent", null, OnTrayOpenClick)
        {
            Font = new Font("Segoe UI", 9F, FontStyle.Bold),
            Name = "_trayOpen", Size = new Size(199, 22)
        };
        _traySeparator1 = new ToolStripSeparator { Name = "_traySeparator1", Size = new Size(196, 6) };
        _trayDownLimit = new ToolStripMenuItem("Ограничение загрузки") { Name = "_trayDownLimit", Size = new Size(199, 22) };
        _trayDownLimit.DropDownOpening += OnTrayDownLimitOpening;
        _trayUpLimit = new ToolStripMenuItem("Ограничение отдачи") { Name = "_trayUpLimit", Size = new Size(199, 22) };
        _trayUpLimit.DropDownOpening += OnTrayUpLimitOpening;
        _traySeparator2 = new ToolStripSeparator { Name = "_traySeparator2", Size = new Size(196, 6) };
        _trayStartAll = new ToolStripMenuItem("Запустить все", null, OnStartAllClick) { Name = "_trayStartAll", Size = new Size(199, 22) };
        _trayStopAll = new ToolStripMenuItem("Остановить все", null, OnStopAllClick) { Name = "_trayStopAll", Size = new Size(199, 22) };
        _traySeparator3 = new ToolStripSeparator { Name = "_traySeparator3", Size = new Size(196, 6) };
        _trayExit = new ToolStripMenuItem("Выход", null, OnExitClick) { Name = "_trayExit", Size = new Size(199, 22) };
        _trayMenu.Items.AddRange(new ToolStripItem[]
        {
            _trayOpen, _traySeparator1, _trayDownLimit, _trayUpLimit,
            _traySeparator2, _trayStartAll, _trayStopAll, _traySeparator3, _trayExit
        });
        _trayMenu.Name = "_trayMenu";
        _trayMenu.Size = new Size(200, 154);

        // ----- основное окно -----
        _timer = new System.Windows.Forms.Timer(components) { Interval = 1000 };
        _timer.Tick += OnTimerTick;

        Text = "sTorrent";
        Name = "MainForm";
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(1134, 681);
        MinimumSize = new Size(640, 400);
        StartPosition = FormStartPosition.CenterScreen;
        Font = new Font("Segoe UI", 9F);
        KeyPreview = true;
        AllowDrop = true;
        MainMenuStrip = _menu;
        DragEnter += OnDragEnterFiles;
        DragDrop += OnDragDropFiles;
        Controls.Add(_mainSplit);
        Controls.Add(_toolbar);
        Controls.Add(_menu);
        Controls.Add(_status);
        _menu.ResumeLayout(false);
        _menu.PerformLayout();
        _toolbar.ResumeLayout(false);
        _toolbar.PerformLayout();
        _mainSplit.Panel1.ResumeLayout(false);
        _mainSplit.Panel2.ResumeLayout(false);
        ((ISupportInitialize)_mainSplit).EndInit();
        _mainSplit.ResumeLayout(false);
        _sidebarMenu.ResumeLayout(false);
        _rightSplit.Panel1.ResumeLayout(false);
        _rightSplit.Panel2.ResumeLayout(false);
        ((ISupportInitialize)_rightSplit).EndInit();
        _rightSplit.ResumeLayout(false);
        _torrentMenu.ResumeLayout(false);
        _details.ResumeLayout(false);
        _trackersPage.ResumeLayout(false);
        _peersPage.ResumeLayout(false);
        _filesPage.ResumeLayout(false);
        _filesMenu.ResumeLayout(false);
        _speedPage.ResumeLayout(false);
        _logPage.ResumeLayout(false);
        _status.ResumeLayout(false);
        _status.PerformLayout();
        _trayMenu.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
