using System.ComponentModel;
using sTorrent.Core;
using sTorrent.Forms;
using sTorrent.Updates;
using MonoTorrent.BEncoding;
using MonoTorrent.Client;
using sTorrent.Ui;

namespace sTorrent;

/// <summary>Метки боковой панели, перетаскивание на них и обновления программы.</summary>
internal sealed partial class MainForm : Form
{
    private static readonly int[] SpeedPresets = { 0, 50, 100, 200, 500, 1000, 2000, 5000, 10000 };

    private static readonly Dictionary<CategoryKind, string> Titles = new()
    {
        [CategoryKind.All] = Tr.T("Торренты"),
        [CategoryKind.Downloading] = Tr.T("Загружаются"),
        [CategoryKind.Seeding] = Tr.T("Раздаются"),
        [CategoryKind.Completed] = Tr.T("Завершённые"),
        [CategoryKind.Active] = Tr.T("Активные"),
        [CategoryKind.Inactive] = Tr.T("Неактивные"),
        [CategoryKind.Hidden] = Tr.T("Скрытые"),
        [CategoryKind.LabelsRoot] = Tr.T("Метки"),
        [CategoryKind.NoLabel] = Tr.T("Без метки")
    };

    // Проверка обновлений идёт по времени события таймера обновления статистики, без отдельного таймера.
    private static readonly TimeSpan UpdateCheckInterval = TimeSpan.FromHours(12);
    private static readonly TimeSpan FirstUpdateCheckDelay = TimeSpan.FromSeconds(20);

    /// <summary>
    /// A label such as "Movies\Horror" also yields its ancestor "Movies", so every group gets its
    /// own node even when no torrent carries the bare group name. Labels differing only in case
    /// collapse into one entry.
    /// </summary>
    private void RefreshSidebar()
    {
        // Каждый путь-предок — собственная группа/метка.
        List<string> labels = _service!.AllLabels()
            .SelectMany(LabelPath.Ancestors)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        // Перестроение дерева выполняется только при изменении сигнатуры состава меток.
        string signature = string.Join("|", labels);
        // The signature compares ordinally, so a case-only rename still rebuilds the tree. When
        // only torrent counts change, the tree is kept and just the captions are updated below.
        if (signature != _labelsSignature)
        {
            _labelsSignature = signature;
            RebuildLabelNodes(labels);
        }

        // Счётчики вида «Торренты (7)»; обновляем только реально изменившиеся подписи.
        var changes = new List<(TreeNode Node, string Text)>();
        CollectCountChanges(_sidebar.Nodes, _service.Items, changes);
        if (changes.Count == 0)
            return;

        // Captions are written inside one BeginUpdate/EndUpdate pair, so the tree repaints once
        // rather than once per node. This is skipped entirely when nothing changed.
        _sidebar.BeginUpdate();
        foreach ((TreeNode node, string text) in changes)
            node.Text = text;
        _sidebar.EndUpdate();
    }

    /// <summary>
    /// Перестраивает ветку групп и меток по их полным именам.
    /// </summary>
    private void RebuildLabelNodes(List<string> labels)
    {
        // The selection is read before nodes are removed, because removing the selected node
        // changes SelectedNode.
        Category selected = SelectedCategory;
        _sidebar.BeginUpdate();
        while (_labelsRoot.Nodes.Count > 1) // [0] — «(без метки)»
            _labelsRoot.Nodes.RemoveAt(1);

        // Case-insensitive keys match the Distinct above, so a child finds its parent whatever
        // case the parent was stored in.
        var nodes = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
        foreach (string label in labels)
        {
            string[] segments = LabelPath.SplitSegments(label);
            var node = Node(segments[^1], new Category(CategoryKind.Label, label), IconKind.Label);
            // Корневая метка попадает в ветку «Метки»; дочерняя — в узел своей группы.
            TreeNode parentNode = segments.Length == 1
                ? _labelsRoot
                : nodes.GetValueOrDefault(string.Join('\\', segments.Take(segments.Length - 1))) ?? _labelsRoot;
            parentNode.Nodes.Add(node);
            nodes[label] = node;
        }

        // Развернутость групп сохраняется между перестроениями.
        foreach ((string group, TreeNode node) in nodes)
            if (!_collapsedLabels.Contains(group))
                node.Expand();
        // A selected label that no longer exists moves the selection to the labels root. A
        // selection outside the labels branch is not touched.
        if (selected.Kind == CategoryKind.Label)
            _sidebar.SelectedNode = nodes.GetValueOrDefault(selected.Label) ?? _labelsRoot;
        _sidebar.EndUpdate();
    }

    /// <summary>
    /// Walks the whole tree recursively and records only captions whose text differs. Every node
    /// scans all items, so the cost is nodes × items per refresh.
    /// </summary>
    private static void CollectCountChanges(
        TreeNodeCollection nodes, IReadOnlyList<TorrentItem> items, List<(TreeNode, string)> changes)
    {
        foreach (TreeNode node in nodes)
        {
            if (node.Tag is Category category)
            {
                // Название берётся последним сегментом пути: метка теперь бывает вложенной, путь в подпись — лишнее.
                string title = category.Kind == CategoryKind.Label
                    ? LabelPath.SplitSegments(category.Label)[^1]
                    : Titles[category.Kind];
                // The labels root has no count of its own.
                string text = category.Kind == CategoryKind.LabelsRoot
                    ? title
                    : $"{title} ({items.Count(i => Matches(i, category))})";
                if (node.Text != text)
                    changes.Add((node, text));
            }
            CollectCountChanges(node.Nodes, items, changes);
        }
    }

    private void OnSidebarMenuOpening(object? sender, CancelEventArgs e)
    {
        if (_service is null)
        {
            // Before the service exists there is nothing to act on, so the menu is not shown at
            // all.
            e.Cancel = true;
            return;
        }

        bool onLabel = SelectedCategory.Kind == CategoryKind.Label;
        _sidebarNewChildLabel.Visible = onLabel;
        _sidebarOpenFolder.Visible = onLabel || SelectedCategory.Kind is CategoryKind.LabelsRoot or CategoryKind.NoLabel;
        _sidebarRemoveLabel.Visible = onLabel;
        // A label can be removed only when no torrent uses it or any label nested under it.
        // RemoveLabel does not touch torrents itself.
        _sidebarRemoveLabel.Enabled = onLabel && !_service.Items.Any(i => LabelPath.IsSameOrChild(i.Label, SelectedCategory.Label));
        _sidebarRemoveLabel.ToolTipText = _sidebarRemoveLabel.Enabled ? "" : Tr.T("Метка используется торрентами");
    }

    private void OnSidebarNewLabelClick(object? sender, EventArgs e) => CreateLabel();

    /// <summary>
    /// «Создать подметку» — путь выбранной метки подставляется в диалог. Кнопка видна только для метки.
    /// </summary>
    private void OnSidebarNewChildLabelClick(object? sender, EventArgs e) =>
        CreateLabel(SelectedCategory.Label);

    private void OnSidebarRemoveLabelClick(object? sender, EventArgs e) => RemoveLabel(SelectedCategory.Label);

    /// <summary>
    /// «Открыть папку» — открывает в Проводнике папку выбранной категории; если папки ещё нет,
    /// сообщает об этом вместо пустого окна.
    /// </summary>
    private void OnSidebarOpenFolderClick(object? sender, EventArgs e)
    {
        // The result may be null. Directory.Exists returns false for null, so that case ends in
        // the message rather than in Explorer.
        string? path = _service!.ResolveFinalPath(SelectedCategory.Label);
        if (Directory.Exists(path))
            OpenInExplorer(path);
        else
            MessageBox.Show(this, Tr.F("Папка ещё не создана:\n{0}", path), "sTorrent");
    }

    /// <param name="parent">Добавить дочернюю метку для существующей (команда «Создать подметку для
    /// [Название]»); пустой путь — корневая.</param>
    private string? CreateLabel(string parent = "")
    {
        string label = LabelPath.Normalize(InputBox.Show(this, Tr.T("Новая метка"),
            Tr.T("Название метки. Вложенность — через «\\», например: Фильмы\\Ужасы"),
            defaultValue: parent.Length > 0 ? parent + "\\" : ""));
        // Cancelling or entering only blanks normalizes to an empty string, and nothing is stored.
        if (label.Length == 0)
            return null;
        _service!.RememberLabel(label);
        RefreshSidebar();
        return label;
    }

    private void RemoveLabel(string label)
    {
        // Drops the label together with all its descendants from the saved list.
        _settings.Labels.RemoveAll(l => LabelPath.IsSameOrChild(l, label));
        _settings.Save();
        // The selection is moved off the label before the refresh, so it cannot stay on a node
        // that is about to disappear.
        _sidebar.SelectedNode = _labelsRoot;
        RefreshAll();
    }

    /// <summary>Узел метки в точке экрана — для перетаскивания торрентов на метку.</summary>
    private TreeNode? LabelNodeAt(Point screenPoint)
    {
        TreeNode? node = _sidebar.GetNodeAt(_sidebar.PointToClient(screenPoint));
        // Only label nodes and the no-label node can take a drop. Status categories return null.
        return node?.Tag is Category { Kind: CategoryKind.Label or CategoryKind.NoLabel } ? node : null;
    }

    /// <summary>Перетаскивание на панель: торренты — на метку (назначает её), файлы торрентов — добавляются.</summary>
    private void OnSidebarDragOver(object? sender, DragEventArgs e)
    {
        bool torrents = e.Data?.GetDataPresent(DragFormat) == true;
        bool files = e.Data?.GetDataPresent(DataFormats.FileDrop) == true;
        TreeNode? node = LabelNodeAt(new Point(e.X, e.Y));

        // Torrents need a label node under the cursor, while torrent files are accepted anywhere
        // on the sidebar.
        if (torrents)
            e.Effect = node is null ? DragDropEffects.None : DragDropEffects.Move;
        else if (files)
            e.Effect = DragDropEffects.Copy;
        else
            e.Effect = DragDropEffects.None;
        HighlightDropTarget(e.Effect == DragDropEffects.None ? null : node);
    }

    private void HighlightDropTarget(TreeNode? node)
    {
        // DragOver fires repeatedly. Returning early for the same node avoids repainting on every
        // mouse move.
        if (ReferenceEquals(_dropTarget, node))
            return;
        if (_dropTarget is not null)
            _dropTarget.BackColor = Color.Empty;
        _dropTarget = node;
        if (node is not null)
            node.BackColor = Color.FromArgb(205, 232, 255);
    }

    private void OnSidebarDragDrop(object? sender, DragEventArgs e)
    {
        TreeNode? node = LabelNodeAt(new Point(e.X, e.Y));
        HighlightDropTarget(null);
        // The no-label node maps to an empty label, which clears the label of dropped torrents.
        string label = node?.Tag is Category { Kind: CategoryKind.Label } c ? c.Label : "";

        if (e.Data?.GetData(DragFormat) is TorrentItem[] torrents && node is not null)
            SetLabel(torrents, label);
        else if (e.Data?.GetData(DataFormats.FileDrop) is string[] files)
            AddTorrentFiles(files, node is null ? null : label); // за пределами меток добавление без этикетки
    }

    // --- Обновления --------------------------------------------------------------

    /// <summary>Проверка обновлений идёт в фоне по времени таймера, кроме случаев немедленного запуска и
    /// ручной проверки.</summary>
    private void SetupUpdates()
    {
        if (!_updater.IsInstalled)
        {
            Log.Info(Tr.F("sTorrent {0} запущен не из установленной копии — обновления отключены",
                AppVersion.Full));
            return;
        }
        // The first automatic check runs 20 seconds after setup, not at startup.
        _nextUpdateCheck = DateTime.Now + FirstUpdateCheckDelay;
    }

    /// <summary>Клик по индикатору в строке состояния — перезапуск сразу ради скачанного обновления.</summary>
    private void OnStatusUpdateClick(object? sender, EventArgs e)
    {
        if (_readyUpdate is { } update)
            RestartToUpdate(update);
    }

    /// <summary>Вызывается таймером обновления статистики — проверка выполняется не чаще <see cref="UpdateCheckInterval"/>.</summary>
    private void MaybeCheckForUpdates()
    {
        if (DateTime.Now < _nextUpdateCheck || _updateBusy || _updateDialogOpen)
            return;
        // Проверка длится до тайм-аута HTTP-клиента Updater; следующая попытка назначается ещё до её завершения, чтобы
        // одна медленная проверка не выстроила целую очередь повторяющихся запросов к серверу обновлений.
        _nextUpdateCheck = DateTime.Now + UpdateCheckInterval;
        if (_settings.CheckForUpdates && _readyUpdate is null)
            _ = CheckForUpdatesAsync(manual: false);
    }

    /// <summary>
    /// Проверяет наличие новой версии. Для автоматической (<c>manual == false</c>) показывается только
    /// если версия не пропущена — иначе проверка молчит, как и при любой ошибке сети (в журнал пишется
    /// всегда). Ручная (<c>manual == true</c>) говорит о результате и о причине всегда.
    /// </summary>
    private async Task CheckForUpdatesAsync(bool manual)
    {
        if (_updateBusy || _updateDialogOpen)
            return; // проверка, загрузка либо диалог выбора уже выполняются — повторный запуск не создаётся

        // A manual check also postpones the next automatic one by the full interval.
        if (manual)
            _nextUpdateCheck = DateTime.Now + UpdateCheckInterval;

        if (!_updater.IsInstalled)
        {
            if (manual)
                MessageBox.Show(this,
                    Tr.F("Эта копия sTorrent {0} запущена из папки сборки, а не установлена.\n", AppVersion.Full) +
                    Tr.T("Проверка и установка обновлений работают только в установленной версии."),
                    Tr.T("Обновления"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        UpdateInfo? ready = _readyUpdate;
        if (ready is not null) // загрузка уже завершена — пересчитывать и предлагать заново незачем
        {
            if (manual)
                OfferUpdate(ready, alreadyDownloaded: true);
            return;
        }

        // The flag is set before the await, so timer ticks that arrive during the request leave it
        // alone.
        _updateBusy = true;
        UpdateInfo? update;
        try
        {
            if (manual)
                _statusInfo.Text = Tr.T("Проверка обновлений…");
            update = await _updater.CheckAsync();
        }
        catch (Exception ex)
        {
            Log.Warning(Tr.T("Не удалось проверить обновления: ") + Updater.Describe(ex));
            if (manual)
                MessageBox.Show(this,
                    Tr.T("Не удалось проверить обновления: ") + Updater.Describe(ex) + Tr.T(".\n\nАдрес: ") + Updater.Url,
                    Tr.T("Обновления"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        finally
        {
            // The flag is cleared before any result dialog is shown. OfferUpdate and
            // DownloadUpdateAsync then set their own flags.
            _updateBusy = false;
            if (manual)
                _statusInfo.Text = "";
        }

        if (update is null)
        {
            if (manual)
                MessageBox.Show(this, Tr.F("У вас последняя версия sTorrent {0}.", AppVersion.Short), Tr.T("Обновления"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        string version = update.Version;
        Log.Info(Tr.F("Доступна новая версия {0}", version));

        // A skipped version silences only automatic checks. A manual check still offers it.
        if (!manual && version == _settings.SkippedUpdateVersion)
            return;

        // On failure this path only logs. The next attempt waits for the next interval.
        if (!manual && _settings.AutoInstallUpdates)
        {
            // Без диалога: загрузка завершается в фоне, установка — при выходе.
            if (await DownloadUpdateAsync(update, showErrors: false))
                SetReadyUpdate(update, notify: true);
            return;
        }

        OfferUpdate(update, alreadyDownloaded: false);
    }

    /// <param name="alreadyDownloaded">Установщик <paramref name="update"/> уже в папке загрузок.</param>
    private void OfferUpdate(UpdateInfo update, bool alreadyDownloaded)
    {
        if (_updateDialogOpen)
            return;
        RestoreFromTray(); // диалог вызывается из окна трея — без этого он открылся бы, оставшись скрытым

        using var form = new UpdateForm(update);
        // While the dialog is open, timer-driven checks return early. The finally resets the flag
        // even if ShowDialog throws.
        _updateDialogOpen = true;
        try
        {
            form.ShowDialog(this);
        }
        finally
        {
            _updateDialogOpen = false;
        }

        // Choice is read after the dialog closes but before `using` disposes the form at method
        // exit.
        switch (form.Choice)
        {
            case UpdateChoice.RestartNow:
            case UpdateChoice.OnExit:
                _ = DownloadThenApplyAsync(update, alreadyDownloaded, form.Choice == UpdateChoice.RestartNow);
                break;
            case UpdateChoice.Skip:
                _settings.SkippedUpdateVersion = update.Version;
                _settings.Save();
                if (alreadyDownloaded)
                {
                    // A skipped version is not installed on exit either.
                    update.Hold?.Dispose();
                    _readyUpdate = null;
                    _statusUpdate.Visible = false;
                }
                break;
            // Closing the dialog without a choice stores nothing, so the next automatic check
            // offers the same version again.
            default:
                break;
        }
    }

    private async Task DownloadThenApplyAsync(UpdateInfo update, bool alreadyDownloaded, bool restartNow)
    {
        if (!alreadyDownloaded && !await DownloadUpdateAsync(update, showErrors: true))
            return; // ошибка уже была показана — без перехода в состояние «готово к перезапуску»
        SetReadyUpdate(update, notify: false);
        if (restartNow)
            RestartToUpdate(update);
    }

    /// <summary>Скачивает установщик с прогрессом в строке состояния.</summary>
    private async Task<bool> DownloadUpdateAsync(UpdateInfo update, bool showErrors)
    {
        _updateBusy = true;
        string version = update.Version;
        try
        {
            // Progress text is posted through BeginInvoke, so the status label is always written
            // on the form's thread.
            await _updater.DownloadAsync(update, percent => BeginInvoke(() =>
                _statusInfo.Text = Tr.F("Загрузка обновления {0}: {1}%", version, percent)));
            Log.Info(Tr.F("Обновление {0} скачано", version));
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(Tr.F("Не удалось скачать обновление {0}", version), ex);
            if (showErrors)
                MessageBox.Show(this, Tr.T("Не удалось скачать обновление: ") + Updater.Describe(ex), Tr.T("Обновления"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
        finally
        {
            _updateBusy = false;
            // The status text is cleared on success too. Readiness is shown separately by
            // _statusUpdate.
            _statusInfo.Text = "";
        }
    }

    /// <summary>
    /// Переводит приложение в состояние «обновление загружено» и показывает индикатор в строке состояния.
    /// </summary>
    private void SetReadyUpdate(UpdateInfo update, bool notify)
    {
        _readyUpdate = update;
        string version = update.Version;
        _statusUpdate.Text = Tr.F("Обновление {0} готово — перезапустить", version);
        _statusUpdate.Visible = true;
        // Only the silent auto-install path passes notify. The balloon stays for 5000 ms.
        if (notify && _settings.NotifyOnComplete) // явно включённые уведомления — как и остальные оповещения трея
            _tray.ShowBalloonTip(5000, Tr.T("Обновление sTorrent"),
                Tr.F("Версия {0} скачана и будет установлена при выходе.", version), ToolTipIcon.Info);
    }

    /// <summary>Запускает установщик и завершает работу, отдавая его установить новую версию.</summary>
    private void RestartToUpdate(UpdateInfo update)
    {
        try
        {
            _updater.ApplyAfterExit(update, restart: true);
        }
        catch (Exception ex)
        {
            Log.Error(Tr.T("Не удалось запустить установку обновления"), ex);
            MessageBox.Show(this, Tr.T("Не удалось запустить установку обновления: ") + Updater.Describe(ex),
                Tr.T("Обновления"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            update.Hold?.Dispose(); // помощник не запущен — удержание больше не нужно
            // Установка не запустилась: пользователь остаётся в программе, индикатор готовности устарел.
            _readyUpdate = null;
            // Hiding the indicator keeps a failed handoff from being clicked again.
            _statusUpdate.Visible = false;
            return;
        }
        _updateHandedOff = true; // OnFormClosing больше не должен заново запускать помощник
        _exitConfirmed = true;  // подтверждение выхода уже дано — без второго вопроса
        ExitApplication();
    }

    /// <summary>
    /// Страховка при выходе со скачанным обновлением: запускает помощник установки, если он ещё не запущен.
    /// </summary>
    private void ApplyReadyUpdateOnExit()
    {
        // The flag is set before the call, so a failed launch is logged once and not retried on a
        // later close.
        if (_readyUpdate is { } update && !_updateHandedOff)
        {
            _updateHandedOff = true;
            try
            {
                // With restart: false, the update installs on exit without relaunching the app.
                _updater.ApplyAfterExit(update, restart: false);
            }
            catch (Exception ex)
            {
                Log.Error(Tr.T("Не удалось запустить установку обновления"), ex);
            }
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct ToolbarIconSize
    {
        public int size;
    }

    private static void SetToolbarIcon(ToolStripButton button, IconKind icon, ref ToolbarIconSize iconSize)
    {
        button.Image = Icons.Get(icon, iconSize.size);
        button.DisplayStyle = ToolStripItemDisplayStyle.Image;
    }
}
