using sTorrent.Core;
using sTorrent.Forms;
using sTorrent.Ui;
using sTorrent.Updates;
using MonoTorrent;
using MonoTorrent.Client;

namespace sTorrent;

/// <summary>
/// A sidebar group: all torrents, a label, or a slice by state.
/// </summary>
sealed record Category(CategoryKind Kind, string Label = "");

/// <summary>
/// The main window: a sidebar of groups, the torrent list with the content of the selected
/// one, details of the current torrent, a log — and a tray icon that keeps it all running.
/// </summary>
sealed partial class MainForm : Form
{
    /// <summary>Speed limits in the tray menu, in KB/s. 0 is unlimited.</summary>
    private static readonly int[] SpeedPresets = [0, 50, 100, 200, 500, 1000, 2000, 5000, 10000];

    /// <summary>
    /// Title texts are translated once, when the class is first used, so a language switch only
    /// shows here after a restart.
    /// </summary>
    private static readonly Dictionary<CategoryKind, string> Titles = new()
    {
        [CategoryKind.All] = Tr.T("Торренты"),
        [CategoryKind.Downloading] = Tr.T("Загружаются"),
        [CategoryKind.Seeding] = Tr.T("Раздаются"),
        [CategoryKind.Completed] = Tr.T("Завершённые"),
        [CategoryKind.Active] = Tr.T("Активные"),
        [CategoryKind.Inactive] = Tr.T("Неактивные"),
        [CategoryKind.LabelsRoot] = Tr.T("Метки"),
        [CategoryKind.NoLabel] = Tr.T("Без метки"),
    };

    private void RefreshSidebar()
    {
        // Missing ancestors are implied: «Films\Horror» puts «Films» above it, too.
        var labels = _service.AllLabels()
            .SelectMany(LabelPath.Ancestors)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        // The signature is joined from the sorted, de-duplicated list, so the tree is rebuilt only
        // when the set of label names changes, not when counts change.
        var signature = string.Join("|", labels);
        if (signature != _labelsSignature) // adding or removing a label
        {
            _labelsSignature = signature;
            RebuildLabelNodes(labels);
        }

        // Only the numbers in the nodes are updated — no tree rebuild, nothing flickers.
        var changes = new List<(TreeNode Node, string Text)>();
        // Counts are recomputed for every node on every refresh, including the label nodes just
        // rebuilt, which start with no count in their text.
        CollectCountChanges(_sidebar.Nodes, _service.Items, changes);
        if (changes.Count == 0)
        {
            return; // nothing changed — don't touch the tree (no flicker)
        }

        _sidebar.BeginUpdate();
        foreach (var (node, text) in changes)
        {
            node.Text = text;
        }

        _sidebar.EndUpdate();
    }

    private void RebuildLabelNodes(List<string> labels)
    {
        var selected = SelectedCategory; // the selection survives the rebuild
        _sidebar.BeginUpdate();
        // The first child of the label root is kept (the "Without label" node); only the label
        // nodes after it are removed.
        while (_labelsRoot.Nodes.Count > 1)
        {
            _labelsRoot.Nodes.RemoveAt(1);
        }

        var nodes = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
        // The ordinal ignore-case dictionary matches the ignore-case de-duplication above, so
        // «films\x» still finds its parent «Films».
        foreach (var label in labels) // sorted — a parent always comes before its children
        {
            var parts = LabelPath.SplitSegments(label);
            var node = Node(parts[^1], new Category(CategoryKind.Label, label), IconKind.Label);
            var parent = parts.Length == 1
                ? _labelsRoot
                : nodes.GetValueOrDefault(string.Join('\\', parts[..^1])) ?? _labelsRoot;
            parent.Nodes.Add(node);
            nodes[label] = node;
        }

        // Nodes can only be expanded after they are added to the tree, hence a second pass.
        foreach (var (label, node) in nodes)
        {
            if (!_collapsedLabels.Contains(label))
            {
                node.Expand(); // expanded unless the user collapsed it
            }
        }

        // When the selected label was removed, the selection falls back to the label root instead
        // of to no node.
        if (selected.Kind == CategoryKind.Label)
        {
            _sidebar.SelectedNode = nodes.GetValueOrDefault(selected.Label) ?? _labelsRoot;
        }

        _sidebar.EndUpdate();
    }

    private static void CollectCountChanges(TreeNodeCollection nodes, IReadOnlyList<TorrentItem> items,
        List<(TreeNode Node, string Text)> changes)
    {
        foreach (TreeNode node in nodes)
        {
            if (node.Tag is Category category)
            {
                // A label node shows only its last segment: «Films\Horror» reads «Horror (3)».
                var name = category.Kind switch
                {
                    CategoryKind.Label => LabelPath.SplitSegments(category.Label).Last(),
                    _ => Titles[category.Kind],
                };
                // The label root shows no count; every other node shows how many items its
                // category matches, e.g. «Seeding (4)».
                var text = category.Kind == CategoryKind.LabelsRoot ? name
                    : $"{name} ({items.Count(i => Matches(i, category))})";
                // Only nodes whose text differs are collected, so an unchanged sidebar leads to no
                // tree update at all.
                if (node.Text != text)
                {
                    changes.Add((node, text));
                }
            }

            CollectCountChanges(node.Nodes, items, changes);
        }
    }

    private void OnSidebarMenuOpening(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // No menu until the service is up.
        if (_service == null)
        {
            e.Cancel = true;
            return;
        }

        var isLabel = SelectedCategory.Kind == CategoryKind.Label;
        _sidebarNewChildLabel.Visible = isLabel;
        _sidebarOpenFolder.Visible = isLabel || SelectedCategory.Kind is CategoryKind.LabelsRoot or CategoryKind.NoLabel;
        _sidebarRemoveLabel.Visible = isLabel;
        // Removal is disabled while any torrent holds the label or one of its children, since
        // removing a parent also removes its children.
        _sidebarRemoveLabel.Enabled = isLabel && !_service.Items.Any(i =>
            // `label\child` is in use by `label` just as well
            LabelPath.IsSameOrChild(i.Label, SelectedCategory.Label));
        _sidebarRemoveLabel.ToolTipText = _sidebarRemoveLabel.Enabled ? "" : Tr.T("Метка используется торрентами");
    }

    private void OnSidebarNewLabelClick(object? sender, EventArgs e) => CreateLabel();

    private void OnSidebarNewChildLabelClick(object? sender, EventArgs e) => CreateLabel(SelectedCategory.Label);

    private void OnSidebarRemoveLabelClick(object? sender, EventArgs e) => RemoveLabel(SelectedCategory.Label);

    private void OnSidebarOpenFolderClick(object? sender, EventArgs e)
    {
        // The folder may not exist yet when no torrent under this category has finished, so it is
        // checked first.
        var path = _service.ResolveFinalPath(SelectedCategory.Label);
        if (Directory.Exists(path))
        {
            OpenInExplorer(path);
        }
        else
        {
            MessageBox.Show(this, Tr.F("Папка ещё не создана:\n{0}", path), "sTorrent");
        }
    }

    private string? CreateLabel(string parent = "")
    {
        // The label can come in «parent\child» form — a nested one right away.
        var example = Tr.T("Название метки. Вложенность — через «\\», например: Фильмы\\Ужасы");
        // A child label starts prefilled with «parent\», so the user only types the last segment.
        var template = parent.Length > 0 ? parent + "\\" : "";
        var label = LabelPath.Normalize(InputBox.Show(this, Tr.T("Новая метка"), example, template));
        // An empty or cancelled input normalises to an empty string and creates nothing.
        if (label.Length == 0)
        {
            return null;
        }

        _service.RememberLabel(label);
        RefreshSidebar();
        return label;
    }

    private void RemoveLabel(string label)
    {
        // A nested label is stored as «a\b»: the label and its children go at once.
        _settings.Labels.RemoveAll(l => LabelPath.IsSameOrChild(l, label));
        _settings.Save();
        _sidebar.SelectedNode = _labelsRoot;
        RefreshAll();
    }

    /// <summary>The label node (or "Without label") under the given screen point.</summary>
    private TreeNode? LabelNodeAt(Point screenPoint) =>
        _sidebar.GetNodeAt(_sidebar.PointToClient(screenPoint)) is { Tag: Category { Kind: CategoryKind.Label or CategoryKind.NoLabel } } node
            ? node : null;

    private void OnSidebarDragOver(object? sender, DragEventArgs e)
    {
        var hasItems = e.Data?.GetDataPresent(DragFormat) ?? false;
        var isFiles = e.Data?.GetDataPresent(DataFormats.FileDrop) ?? false;
        var target = LabelNodeAt(new Point(e.X, e.Y));
        // Torrents dragged from the list need a label target; dropped files are accepted anywhere
        // in the sidebar.
        if (hasItems)
        {
            e.Effect = target == null ? DragDropEffects.None : DragDropEffects.Move;
        }
        else if (isFiles)
        {
            e.Effect = DragDropEffects.Copy;
        }
        else
        {
            e.Effect = DragDropEffects.None;
        }

        HighlightDropTarget(e.Effect == DragDropEffects.None ? null : target);
    }

    private void HighlightDropTarget(TreeNode? node)
    {
        // Repeated drag-over events on the same node change nothing, so the highlight does not
        // flicker.
        if (ReferenceEquals(_dropTarget, node))
        {
            return;
        }

        if (_dropTarget != null)
        {
            _dropTarget.BackColor = Color.Empty;
        }

        _dropTarget = node;
        if (node != null)
        {
            node.BackColor = Color.FromArgb(205, 232, 255);
        }
    }

    private void OnSidebarDragDrop(object? sender, DragEventArgs e)
    {
        var node = LabelNodeAt(new Point(e.X, e.Y));
        HighlightDropTarget(null);
        // A drop on «Without label» yields an empty label, which clears the label of the dropped
        // torrents.
        var label = node?.Tag is Category { Kind: CategoryKind.Label } c ? c.Label : "";
        if (e.Data?.GetData(DragFormat) is TorrentItem[] items && node != null)
        {
            SetLabel(items, label);
        }
        else if (e.Data?.GetData(DataFormats.FileDrop) is string[] files)
        {
            // Dropped a .torrent file on a label in the sidebar — add it straight under
            // that label (or without one, when dropped on the sidebar but not on a label).
            AddTorrentFiles(files, node == null ? null : label);
        }
    }

    // --- Updates ---

    /// <summary>First check, 20 seconds after launch.</summary>
    private static readonly TimeSpan FirstUpdateCheckDelay = TimeSpan.FromSeconds(20);
    private static readonly TimeSpan UpdateCheckInterval = TimeSpan.FromHours(12);

    private void SetupUpdates()
    {
        if (_updater.IsInstalled)
        {
            // Only an installed copy schedules checks; otherwise the next check time stays at its
            // default.
            _nextUpdateCheck = DateTime.Now + FirstUpdateCheckDelay;
        }
        else
        {
            Log.Info(Tr.F("sTorrent {0} запущен не из установленной копии — обновления отключены", AppVersion.Full));
        }
    }

    /// <summary>The footer link: restarts to install the downloaded version.</summary>
    private void OnStatusUpdateClick(object? sender, EventArgs e)
    {
        if (_readyUpdate is { } ready)
        {
            RestartToUpdate(ready);
        }
    }

    /// <summary>Starts the next check when one is due.</summary>
    private void MaybeCheckForUpdates()
    {
        // The periodic caller returns early while a check, download or dialog is running, so work
        // never overlaps.
        if (DateTime.Now < _nextUpdateCheck || _updateBusy || _updateDialogOpen)
        {
            return;
        }

        // The next time is moved forward before the check starts, so a failing check is not
        // retried on every tick.
        _nextUpdateCheck = DateTime.Now + UpdateCheckInterval;
        // A version already downloaded — no point checking again.
        if (_settings.CheckForUpdates && _readyUpdate == null)
        {
            CheckForUpdatesAsync(false);
        }
    }

    private async Task CheckForUpdatesAsync(bool manual)
    {
        if (_updateBusy || _updateDialogOpen)
        {
            return;
        }

        if (manual)
        {
            // The next automatic check a full interval later, not soon after this manual one.
            _nextUpdateCheck = DateTime.Now + UpdateCheckInterval;
        }

        if (!_updater.IsInstalled)
        {
            if (manual)
            {
                MessageBox.Show(this,
                    Tr.F("Эта копия sTorrent {0} запущена из папки сборки, а не установлена.\n", AppVersion.Full)
                    + Tr.T("Проверка и установка обновлений работают только в установленной версии."),
                    Tr.T("Обновления"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return;
        }

        if (_readyUpdate is { } ready)
        {
            // Downloaded already in the background: a manual check just asks about that version.
            if (manual)
            {
                OfferUpdate(ready, alreadyDownloaded: true);
            }
            return;
        }

        // The busy flag is cleared in the finally block, so the error path and the no-update path
        // both release it.
        _updateBusy = true;
        UpdateInfo? update;
        try
        {
            if (manual)
            {
                _statusInfo.Text = Tr.T("Проверка обновлений…");
            }
            update = await _updater.CheckAsync();
        }
        catch (Exception e)
        {
            Log.Warning(Tr.T("Не удалось проверить обновления: ") + Updater.Describe(e));
            if (manual)
            {
                MessageBox.Show(this, Tr.T("Не удалось проверить обновления: ") + Updater.Describe(e)
                    + Tr.T(".\n\nАдрес: ") + Updater.Url, Tr.T("Обновления"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return;
        }
        finally
        {
            _updateBusy = false;
            if (manual)
            {
                _statusInfo.Text = "";
            }
        }

        if (update == null)
        {
            if (manual)
            {
                MessageBox.Show(this, Tr.F("У вас последняя версия sTorrent {0}.", AppVersion.Short),
                    Tr.T("Обновления"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return;
        }

        Log.Info(Tr.F("Доступна новая версия {0}", update.Version));
        // A skipped version is only hidden from automatic checks; a manual check still offers it.
        if (!manual && update.Version == _settings.SkippedUpdateVersion)
        {
            return; // asked about it already and was told to skip this version
        }

        if (!manual && _settings.AutoInstallUpdates)
        {
            // Installing without asking — straight into download, and the briefest of notices.
            if (await DownloadUpdateAsync(update, showErrors: false))
            {
                SetReadyUpdate(update, notify: true);
            }
        }
        else
        {
            OfferUpdate(update, alreadyDownloaded: false);
        }
    }

    /// <summary>Showing the info window and acting on the user's choice: download / restart / skip.</summary>
    private void OfferUpdate(UpdateInfo update, bool alreadyDownloaded)
    {
        if (_updateDialogOpen)
        {
            return;
        }

        RestoreFromTray();
        using var dialog = new UpdateForm(update);
        // The flag is set before the modal dialog and cleared in finally, so checks started during
        // the dialog do nothing.
        _updateDialogOpen = true;
        try
        {
            dialog.ShowDialog(this);
        }
        finally
        {
            _updateDialogOpen = false;
        }

        // Every choice that leads to the download — it runs on its own, without holding the dialog.
        switch (dialog.Choice)
        {
            case UpdateChoice.DownloadNow:
            case UpdateChoice.RestartNow:
                // The download runs in the background after the dialog closes; the task is not
                // awaited, and its errors are reported inside.
                DownloadThenApplyAsync(update, alreadyDownloaded, restartNow: dialog.Choice == UpdateChoice.RestartNow);
                break;
            case UpdateChoice.Skip:
                _settings.SkippedUpdateVersion = update.Version;
                _settings.Save();
                break;
        }
    }

    private async Task DownloadThenApplyAsync(UpdateInfo update, bool alreadyDownloaded, bool restartNow)
    {
        if (!alreadyDownloaded && !await DownloadUpdateAsync(update, showErrors: true))
        {
            return;
        }

        SetReadyUpdate(update, notify: false); // the dialog was already up — the footer link fits.
        if (restartNow)
        {
            RestartToUpdate(update);
        }
    }

    /// <summary>Progress goes into the footer — the user keeps working; <see langword="true"/> on success.</summary>
    private async Task<bool> DownloadUpdateAsync(UpdateInfo update, bool showErrors)
    {
        _updateBusy = true;
        var version = update.Version;
        try
        {
            await _updater.DownloadAsync(update, percent =>
                BeginInvoke(() => _statusInfo.Text = Tr.F("Загрузка обновления {0}: {1}%", version, percent)));
            Log.Info(Tr.F("Обновление {0} скачано", version));
            return true;
        }
        catch (Exception e)
        {
            Log.Error(Tr.F("Не удалось скачать обновление {0}", version), e);
            if (showErrors)
            {
                MessageBox.Show(this, Tr.T("Не удалось скачать обновление: ") + Updater.Describe(e),
                    Tr.T("Обновления"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return false;
        }
        finally
        {
            _updateBusy = false;
            // The footer is cleared on success and on failure alike.
            _statusInfo.Text = "";
        }
    }

    /// <summary>A downloaded version sits in the footer until the app quits (or the user restarts sooner).</summary>
    private void SetReadyUpdate(UpdateInfo update, bool notify)
    {
        _readyUpdate = update;
        var version = update.Version;
        _statusUpdate.Text = Tr.F("Обновление {0} готово — перезапустить", version);
        _statusUpdate.Visible = true;
        if (notify && _settings.NotifyOnComplete)
        {
            _tray.ShowBalloonTip(5000, Tr.T("Обновление sTorrent"),
                Tr.F("Версия {0} скачана и будет установлена при выходе.", version), ToolTipIcon.Info);
        }
    }

    private void RestartToUpdate(UpdateInfo update)
    {
        try
        {
            _updater.ApplyAfterExit(update, restart: true);
        }
        catch (Exception e)
        {
            Log.Error(Tr.T("Не удалось запустить установку обновления"), e);
            MessageBox.Show(this, Tr.T("Не удалось запустить установку обновления: ") + Updater.Describe(e),
                Tr.T("Обновления"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // After a failed handoff the update is forgotten, so exit does not try to install it
            // again.
            update.Hold?.Dispose(); // don't keep the downloaded data locked after a failed handoff
            _readyUpdate = null;
            _statusUpdate.Visible = false;
            return;
        }

        // The handoff flag stops ApplyReadyUpdateOnExit from starting a second install while the
        // window closes.
        _updateHandedOff = true;
        _exitConfirmed = true;
        ExitApplication();
    }

    /// <summary>On exit (closing the window or via the tray): install when one is ready.</summary>
    private void ApplyReadyUpdateOnExit()
    {
        // Runs on every exit path; the flag makes it happen at most once, and a failure is only
        // logged so that exit goes on.
        if (_readyUpdate is { } update && !_updateHandedOff)
        {
            _updateHandedOff = true;
            try
            {
                _updater.ApplyAfterExit(update, restart: false);
            }
            catch (Exception e)
            {
                Log.Error(Tr.T("Не удалось запустить установку обновления"), e);
            }
        }
    }
}
