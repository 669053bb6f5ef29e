/*
 * Edits a clone of the caller's settings through pages that are built only when their tree node is
 * first selected, then cached by node name. Each new page is bound to the working copy and a
 * shared context, and its Changed event enables the Apply button. OK and Apply make every cached
 * page write back, check the enabled folder options, and only then pass a fresh clone to the
 * supplied async handler. On close, the selected node name is stored in the caller's settings so
 * the next opening returns to that section.
 */
using sTorrent.Core;
using sTorrent.Forms.Settings.Pages;
using sTorrent.Ui;

namespace sTorrent.Forms.Settings;

/// <summary>
/// Диалог «Настройки»: слева дерево разделов (как в µTorrent), справа — страница.
/// Страницы правят копию <see cref="AppSettings"/>; «ОК»/«Применить» вызывают
/// переданный обработчик, который сохраняет и применяет настройки.
/// </summary>
internal sealed class SettingsForm : Form
{
    private readonly AppSettings _working;
    private readonly Func<AppSettings, Task> _applyAsync;
    private readonly Dictionary<string, SettingsPage> _pages = [];
    private readonly SettingsContext _ctx;

    public SettingsForm(AppSettings settings, TransferHistory history,
                        IReadOnlyList<string> labelsInUse, Func<AppSettings, Task> apply)
    {
        InitializeComponent();
        FormSetup.Apply(this);
        // Cancel leaves the caller's object untouched because pages only ever see this copy.
        _working = settings.Clone();
        _applyAsync = apply;
        _ctx = new(history, labelsInUse);
        _tree.ExpandAll();
        // The stored key may match a node's Name or its Text; an unknown or empty key falls back
        // to the first node, "General".
        _tree.SelectedNode = FindNode(_tree.Nodes, settings.Ui.SettingsPage) ?? _tree.Nodes[0];
        // Written to the original settings, not the clone, so the section is remembered whether
        // the dialog ends with OK or Cancel.
        FormClosed += (_, _) => settings.Ui.SettingsPage = _tree.SelectedNode?.Name ?? "";
    }

    /// <summary>
    /// Depth-first, so child sections such as "Cache" under "Advanced" are found too.
    /// </summary>
    private static TreeNode? FindNode(TreeNodeCollection nodes, string key)
    {
        foreach (TreeNode n in nodes)
        {
            if (n.Name == key || n.Text == key) return n;
            if (FindNode(n.Nodes, key) is { } found) return found;
        }
        return null;
    }

    private void OnTreeAfterSelect(object sender, TreeViewEventArgs e)
    {
        if (e.Node is not null) ShowPage(e.Node);
    }

    private void ShowPage(TreeNode node)
    {
        _header.Text = node.Text;
        // Reusing the cached page keeps unsaved edits when the user switches away and back.
        if (!_pages.TryGetValue(node.Name, out var page))
        {
            // A node name with no factory gets a plain SettingsPage, whose load and save do
            // nothing.
            page = PageFactories.TryGetValue(node.Name, out var make) ? make() : new SettingsPage();
            page.Dock = DockStyle.Fill;
            // Bind loads values before it attaches change watchers, so filling the controls does
            // not enable Apply.
            page.Bind(_working, _ctx);
            page.Changed += () => _apply.Enabled = true;
            _pages[node.Name] = page;
        }
        _host.SuspendLayout();
        // Clear only detaches the previous page; it stays in _pages and is disposed with the form.
        _host.Controls.Clear();
        _host.Controls.Add(page);
        _host.ResumeLayout();
    }

    private async void OnOkClick(object sender, EventArgs e)
    {
        // On a validation failure the dialog stays open with the warning shown.
        if (await ApplyAsync()) DialogResult = DialogResult.OK;
    }

    private async void OnApplyClick(object sender, EventArgs e) => await ApplyAsync();

    private async Task<bool> ApplyAsync()
    {
        // Only pages that were opened exist in _pages; unopened sections keep the values already
        // in _working. All pages write back before validation so the check sees every edit.
        foreach (var page in _pages.Values) page.SaveSettings(_working);
        if (!Validate(out var error))
        {
            MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
        // Apply is enabled again only by a later Changed event from some page.
        _apply.Enabled = false;
        // A separate clone keeps the handler's copy apart from further edits made while the dialog
        // stays open after Apply.
        await _applyAsync(_working.Clone());
        return true;
    }

    // Включённые флаги требуют подходящего пути: полный путь и нет запрещённых символов.
    private bool Validate(out string error)
    {
        // Rules run in order and the first failure wins: with MoveCompleted on and the path "done"
        // (not fully qualified), its hint is returned even if later rules would fail too. Options
        // that are off are not checked, so their paths may be blank.
        error = "";
        (bool On, string Path, string Hint)[] rules =
        [
            (_working.UseDownloadDirectory, _working.DownloadDirectory, Tr.T("Укажите полный путь к папке загрузок (раздел «Папки»).")),
            (_working.MoveCompleted, _working.MoveCompletedDirectory, Tr.T("Укажите полный путь к папке для завершённых загрузок (раздел «Папки»).")),
            (_working.StoreTorrentFiles, _working.StoreTorrentFilesDirectory, Tr.T("Укажите папку для сохранения .torrent-файлов (раздел «Папки»).")),
            (_working.MoveCompletedTorrentFiles, _working.MoveCompletedTorrentFilesDirectory, Tr.T("Укажите папку для .torrent-файлов завершённых задач (раздел «Папки»).")),
            (_working.AutoLoadTorrents, _working.AutoLoadDirectory, Tr.T("Укажите папку автозагрузки торрентов (раздел «Папки»)."))
        ];
        foreach (var (on, path, hint) in rules)
        {
            if (!on) continue;
            // Only the check uses the trimmed text; the stored path is left as typed.
            var trimmed = path.Trim();
            if (!Path.IsPathFullyQualified(trimmed)) error = hint;
            else if (LabelPath.FindFolderProblem(trimmed) is { } bad) error = $"{bad} {Tr.T("Раздел «Папки».")}";
            if (error.Length > 0) break;
        }
        return error.Length == 0;
    }

    // ---- разметка -----------------------------------------------------------

    private System.ComponentModel.IContainer? components = null;
    private Panel _treePanel = null!;
    private TreeView _tree = null!;
    private Panel _rightPanel = null!;
    private Panel _host = null!;
    private Label _header = null!;
    private Panel _buttonsPanel = null!;
    private Button _ok = null!;
    private Button _cancel = null!;
    private Button _apply = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components is not null)) components.Dispose();
        // Pages not on show are no longer children of the form, so they are disposed here.
        if (disposing) foreach (var page in _pages.Values) page.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Node Name values are the keys of PageFactories and of the remembered section; Text is only
    /// what is displayed.
    /// </summary>
    private void InitializeComponent()
    {
        _treePanel = new Panel();
        _tree = new TreeView();
        _rightPanel = new Panel();
        _host = new Panel();
        _header = new Label();
        _buttonsPanel = new Panel();
        _ok = new Button();
        _cancel = new Button();
        _apply = new Button();
        _treePanel.SuspendLayout();
        _rightPanel.SuspendLayout();
        _buttonsPanel.SuspendLayout();
        SuspendLayout();
        // 
        // _treePanel
        // 
        _treePanel.Controls.Add(_tree);
        _treePanel.Dock = DockStyle.Left;
        _treePanel.Location = new Point(0, 0);
        _treePanel.Name = "_treePanel";
        _treePanel.Padding = new Padding(8, 8, 4, 0);
        _treePanel.Size = new Size(170, 514);
        _treePanel.TabIndex = 0;
        // 
        // _tree
        // 
        _tree.Dock = DockStyle.Fill;
        _tree.FullRowSelect = true;
        _tree.HideSelection = false;
        _tree.Location = new Point(8, 8);
        _tree.Name = "_tree";
        _tree.Nodes.AddRange([
            new TreeNode("Общие") { Name = "General", Text = "Общие" },
            new TreeNode("Интерфейс") { Name = "Interface", Text = "Интерфейс" },
            new TreeNode("Папки") { Name = "Folders", Text = "Папки" },
            new TreeNode("Метки") { Name = "Labels", Text = "Метки" },
            new TreeNode("Соединение") { Name = "Connection", Text = "Соединение" },
            new TreeNode("Скорость") { Name = "Speed", Text = "Скорость" },
            new TreeNode("BitTorrent") { Name = "BitTorrent", Text = "BitTorrent" },
            new TreeNode("Предел передачи") { Name = "TransferCap", Text = "Предел передачи" },
            new TreeNode("Очерёдность") { Name = "Queue", Text = "Очерёдность" },
            new TreeNode("Планировщик") { Name = "Scheduler", Text = "Планировщик" },
            new TreeNode("Дополнительно", [
                new TreeNode("Кэширование") { Name = "Cache", Text = "Кэширование" },
                new TreeNode("Запуск программы") { Name = "RunProgram", Text = "Запуск программы" }
            ]) { Name = "Advanced", Text = "Дополнительно" }
        ]);
        _tree.Size = new Size(158, 506);
        _tree.TabIndex = 0;
        _tree.AfterSelect += OnTreeAfterSelect;
        // 
        // _rightPanel
        // 
        _rightPanel.Controls.Add(_host);
        _rightPanel.Controls.Add(_header);
        _rightPanel.Dock = DockStyle.Fill;
        _rightPanel.Location = new Point(170, 0);
        _rightPanel.Name = "_rightPanel";
        _rightPanel.Padding = new Padding(4, 8, 10, 0);
        _rightPanel.Size = new Size(550, 514);
        _rightPanel.TabIndex = 1;
        // 
        // _host
        // 
        _host.Dock = DockStyle.Fill;
        _host.Location = new Point(4, 38);
        _host.Name = "_host";
        _host.Padding = new Padding(0, 6, 0, 0);
        _host.Size = new Size(536, 476);
        _host.TabIndex = 1;
        // 
        // _header
        // 
        _header.BackColor = Color.FromArgb(0, 120, 215);
        _header.Dock = DockStyle.Top;
        _header.Font = new Font("Segoe UI", 11F, FontStyle.Bold);
        _header.ForeColor = Color.White;
        _header.Location = new Point(4, 8);
        _header.Name = "_header";
        _header.Padding = new Padding(6, 0, 0, 0);
        _header.Size = new Size(536, 30);
        _header.TabIndex = 0;
        _header.Text = "Раздел";
        _header.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // _buttonsPanel
        // 
        _buttonsPanel.Controls.Add(_ok);
        _buttonsPanel.Controls.Add(_cancel);
        _buttonsPanel.Controls.Add(_apply);
        _buttonsPanel.Dock = DockStyle.Bottom;
        _buttonsPanel.Location = new Point(0, 514);
        _buttonsPanel.Name = "_buttonsPanel";
        _buttonsPanel.Size = new Size(720, 46);
        _buttonsPanel.TabIndex = 2;
        // 
        // _ok
        // 
        _ok.Location = new Point(410, 10);
        _ok.Name = "_ok";
        _ok.Size = new Size(95, 27);
        _ok.TabIndex = 0;
        _ok.Text = "ОК";
        _ok.UseVisualStyleBackColor = true;
        _ok.Click += OnOkClick;
        // 
        // _cancel
        // 
        _cancel.DialogResult = DialogResult.Cancel;
        _cancel.Location = new Point(511, 10);
        _cancel.Name = "_cancel";
        _cancel.Size = new Size(95, 27);
        _cancel.TabIndex = 1;
        _cancel.Text = "Отмена";
        _cancel.UseVisualStyleBackColor = true;
        // 
        // _apply
        // 
        _apply.Enabled = false;
        _apply.Location = new Point(612, 10);
        _apply.Name = "_apply";
        _apply.Size = new Size(95, 27);
        _apply.TabIndex = 2;
        _apply.Text = "Применить";
        _apply.UseVisualStyleBackColor = true;
        _apply.Click += OnApplyClick;
        // 
        // SettingsForm
        // 
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        CancelButton = _cancel;
        ClientSize = new Size(720, 560);
        Controls.Add(_rightPanel);
        Controls.Add(_treePanel);
        Controls.Add(_buttonsPanel);
        Font = new Font("Segoe UI", 9F);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SettingsForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Настройки";
        _treePanel.ResumeLayout(false);
        _rightPanel.ResumeLayout(false);
        _buttonsPanel.ResumeLayout(false);
        ResumeLayout(false);
    }

    // Раздел дерева (ключ = имя узла) → страница. Раздел без своей страницы — обычная
    // SettingsPage.
    private static readonly Dictionary<string, Func<SettingsPage>> PageFactories = new()
    {
        ["General"] = () => new GeneralPage(),
        ["Interface"] = () => new InterfacePage(),
        ["Folders"] = () => new FoldersPage(),
        ["Labels"] = () => new LabelsPage(),
        ["Connection"] = () => new ConnectionPage(),
        ["Speed"] = () => new SpeedPage(),
        ["BitTorrent"] = () => new BitTorrentPage(),
        ["TransferCap"] = () => new TransferCapPage(),
        ["Queue"] = () => new QueuePage(),
        ["Scheduler"] = () => new SchedulerPage(),
        ["Advanced"] = () => new AdvancedPage(),
        ["Cache"] = () => new CachePage(),
        ["RunProgram"] = () => new RunProgramPage()
    };
}
