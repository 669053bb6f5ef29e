/*
 * Implements the commands behind MainForm's handlers: starting, stopping, queue moves, removal,
 * labels, hiding, moving data, copying magnet links, dragging, adding, opening folders, the tray
 * and global speed limits. The selection is copied to a list before any await. Each call that
 * returns a Task goes through Run, which reports a failure and refreshes the window afterwards.
 * ForSelected and ForAll feed ForEach, which awaits the action for one torrent at a time in list
 * order. Many commands do nothing while _service is null or nothing is selected.
 */
using System.ComponentModel;
using System.Diagnostics;
using sTorrent.Core;
using sTorrent.Forms;
using sTorrent.Ui;

namespace sTorrent;

/// <summary>Команды над торрентами, метками, трей и ограничения скорости.</summary>
internal sealed partial class MainForm
{
    // ------------------------------------------------------------- выбранные торренты

    private void ForSelected(Func<TorrentItem, Task> action) => ForEach(_list.SelectedTorrents.ToList(), action);

    private void ForAll(Func<TorrentItem, Task> action)
    {
        if (_service != null)
            ForEach(_service.Items.ToList(), action);
    }

    private void ForEach(List<TorrentItem> items, Func<TorrentItem, Task> action)
    {
        if (_service == null || items.Count == 0)
            return;
        // The actions run one after another, not in parallel. An exception from one torrent stops
        // the rest, and Run reports it once.
        Run(async () =>
        {
            foreach (var item in items)
                await action(item);
        });
    }

    private void MoveSelectedInQueue(QueueMove move)
    {
        var items = _list.SelectedTorrents.ToList();
        // The whole selection goes to the service in a single call rather than one torrent at a
        // time.
        if (_service != null && items.Count > 0)
            Run(() => _service.MoveInQueueAsync(items, move));
    }

    private void RemoveSelected(bool deleteData)
    {
        var items = _list.SelectedTorrents.ToList();
        if (_service == null || items.Count == 0)
            return;

        if (_settings.ConfirmDelete)
        {
            // For one torrent the question names it; for three it shows the count, 3.
            string question = items.Count == 1 ? Tr.F("Удалить «{0}»?", items[0].Name) : Tr.F("Удалить выбранные торренты ({0})?", items.Count);
            if (deleteData)
                question += "\n\n" + Tr.T("Загруженные файлы будут отправлены в корзину.");
            // Any answer other than Yes, including closing the box, cancels the removal.
            if (MessageBox.Show(this, question, "sTorrent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
        }

        Run(async () =>
        {
            foreach (var item in items)
            {
                // Taken before removal: afterwards the engine no longer knows the files.
                var paths = deleteData ? TorrentService.GetDataPaths(item) : [];
                await _service!.RemoveAsync(item);
                // A torrent's files go to the recycle bin only after that torrent has been
                // removed.
                foreach (string path in paths)
                    RecycleBin.Delete(path);
            }
        });
    }

    /// <summary>The torrent's data on disk, or its save folder while there is none.</summary>
    private static string DataPathOf(TorrentItem item) =>
        TorrentService.GetDataPaths(item).FirstOrDefault(p => File.Exists(p) || Directory.Exists(p)) ?? item.SavePath;

    private void OnOpenFolderClick(object? sender, EventArgs e)
    {
        // Uses the focused torrent rather than the whole selection, so only one folder opens.
        if (_list.FocusedTorrent is { } item)
            OpenInExplorer(DataPathOf(item));
    }

    private void OnListDoubleClick(object? sender, EventArgs e)
    {
        if (_list.FocusedTorrent is not { } item || _service == null)
            return;
        // A completed torrent uses the seeding double-click setting, and an unfinished one uses
        // the downloading setting.
        switch (item.IsComplete ? _settings.DoubleClickSeeding : _settings.DoubleClickDownloading)
        {
            case DoubleClickAction.OpenFolder:
                OpenInExplorer(DataPathOf(item));
                break;
            case DoubleClickAction.Properties:
                OnPropertiesClick(sender, e);
                break;
            case DoubleClickAction.StartStop:
                // IsActive is read at click time, so the same action starts a stopped torrent and
                // stops a running one.
                Run(() => item.IsActive ? _service.StopAsync(item) : _service.StartAsync(item));
                break;
            case DoubleClickAction.OpenFile:
                string path = DataPathOf(item);
                // UseShellExecute hands the path to the shell, which opens it with its associated
                // program. The returned Process is disposed at once because nothing waits on it.
                try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })?.Dispose(); }
                catch (Exception ex) { MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                break;
        }
    }

    private void OnListSelectedIndexChanged(object? sender, EventArgs e)
    {
        RefreshDetails();
        UpdateToolbarState();
    }

    /// <summary>Enter, Del and Shift+Del in the list, as the list's menu shows them.</summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Only Enter, Delete and Shift+Delete are taken, and only while focus is inside the list.
        // Every other key, and any key outside the list, goes to the base handling.
        if (!_list.ContainsFocus || keyData is not (Keys.Enter or Keys.Delete or (Keys.Shift | Keys.Delete)))
            return base.ProcessCmdKey(ref msg, keyData);
        if (keyData == Keys.Enter)
            OnOpenFolderClick(this, EventArgs.Empty);
        else
            RemoveSelected(deleteData: keyData != Keys.Delete);
        // Returning true marks the key as handled.
        return true;
    }

    private void OnRecheckClick(object? sender, EventArgs e) => ForSelected(t => _service!.RecheckAsync(t));

    private void OnMoveToLabelClick(object? sender, EventArgs e) => ForSelected(t => _service!.MoveToLabelFolderAsync(t));

    private void OnMoveToClick(object? sender, EventArgs e)
    {
        var items = _list.SelectedTorrents.ToList();
        if (_service == null || items.Count == 0)
            return;
        // The dialog starts in the first selected torrent's save folder. The chosen folder then
        // applies to every selected torrent.
        using var dialog = new FolderBrowserDialog { SelectedPath = items[0].SavePath, Description = Tr.T("Переместить файлы в папку:") };
        if (dialog.ShowDialog(this) == DialogResult.OK)
            ForEach(items, t => _service.MoveToAsync(t, dialog.SelectedPath, labelManaged: false));
    }

    /// <summary>Hides the selected torrents, or brings them back when all of them are hidden.</summary>
    private void OnHideClick(object? sender, EventArgs e)
    {
        var items = _list.SelectedTorrents.ToList();
        if (_service != null && items.Count > 0)
            _service.SetHidden(items, !items.All(i => i.Hidden));
    }

    private void OnCopyMagnetClick(object? sender, EventArgs e)
    {
        // One link per selected torrent, joined by newlines. Nothing is copied when no torrent is
        // selected.
        var links = _list.SelectedTorrents.Select(MagnetOf).ToList();
        if (links.Count > 0)
            Clipboard.SetText(string.Join(Environment.NewLine, links));
    }

    /// <summary>
    /// A stored magnet link is used as it is. Otherwise one is built from the upper-cased info
    /// hash, the escaped name and one tr parameter per current tracker, so a name "My File" becomes
    /// dn=My%20File.
    /// </summary>
    private static string MagnetOf(TorrentItem item) =>
        item.Record.MagnetUri ?? "magnet:?xt=urn:btih:" + item.InfoHash.ToUpperInvariant()
            + "&dn=" + Uri.EscapeDataString(item.Name)
            + string.Concat(TorrentService.CurrentTrackers(item).Select(t => "&tr=" + Uri.EscapeDataString(t)));

    private void OnPropertiesClick(object? sender, EventArgs e)
    {
        if (_service == null || _list.FocusedTorrent is not { } item)
            return;
        using var dialog = new PropertiesForm(item, _settings);
        // Only the tracker list from the dialog is applied, and only when the dialog closes with
        // OK.
        if (dialog.ShowDialog(this) == DialogResult.OK)
            Run(() => _service.ApplyPropertiesAsync(item, dialog.Trackers));
    }

    // ------------------------------------------------------------- метки

    /// <summary>Fills the label submenu: no label, every known label, and a new one.</summary>
    private void OnTorrentMenuOpening(object? sender, CancelEventArgs e)
    {
        // A right-click on the column header opens the columns menu instead.
        if (_list.HeaderContains(Cursor.Position))
        {
            // Cancelling stops the torrent menu from appearing as well as the columns menu.
            e.Cancel = true;
            _columnsMenu.Show(Cursor.Position);
            return;
        }
        var items = _list.SelectedTorrents.ToArray();
        if (_service == null || items.Length == 0)
        {
            // Without a service or a selection, no menu appears at all.
            e.Cancel = true;
            return;
        }
        // Rebuilt on every opening, so labels created or removed since the last opening are listed
        // correctly.
        _tmLabel.DropDownItems.Clear();
        // The empty string leads the list and stands for no label.
        foreach (string label in new[] { "" }.Concat(_service.AllLabels()))
        {
            // Each item captures the selected items and its own label. It is checked only when
            // every selected torrent already has that label, compared ignoring case, so a mixed
            // selection shows no check.
            _tmLabel.DropDownItems.Add(new ToolStripMenuItem(label.Length == 0 ? Tr.T("Без метки") : label, null, (_, _) => SetLabel(items, label))
            {
                Checked = items.All(i => string.Equals(i.Label, label, StringComparison.OrdinalIgnoreCase)),
            });
        }
        _tmLabel.DropDownItems.Add(new ToolStripSeparator());
        _tmLabel.DropDownItems.Add(Tr.T("Новая метка…"), null, (_, _) =>
        {
            // The label is applied only when CreateLabel returns a non-null value.
            if (CreateLabel() is { } label)
                SetLabel(items, label);
        });
        // Hide shows as checked only when every selected torrent is hidden, which matches what
        // OnHideClick will do.
        _tmHide.Checked = items.All(i => i.Hidden);
    }

    private void SetLabel(TorrentItem[] items, string label) =>
        ForEach(items.ToList(), t => _service!.SetLabelAsync(t, label));

    private void OnListItemDrag(object? sender, ItemDragEventArgs e)
    {
        var items = _list.SelectedTorrents.ToArray();
        if (items.Length == 0)
            return;
        var data = new DataObject();
        // The selected TorrentItem array itself is stored under the DragFormat key, and the drag
        // offers only a move.
        data.SetData(DragFormat, items);
        _list.DoDragDrop(data, DragDropEffects.Move);
    }

    // ------------------------------------------------------------- добавление

    private void AddTorrentFromFileDialog()
    {
        using var dialog = new OpenFileDialog
        {
            Title = Tr.T("Добавить торрент"),
            Filter = Tr.T("Торрент-файлы (*.torrent)|*.torrent|Все файлы (*.*)|*.*"),
            Multiselect = true,
        };
        // Multiselect lets several files be added with one confirmation.
        if (dialog.ShowDialog(this) == DialogResult.OK)
            AddTorrentFiles(dialog.FileNames);
    }

    private void AddFromUrlDialog()
    {
        // InputBox returns "" on cancel, so the length check below covers both a cancel and a
        // blank entry.
        string link = InputBox.Show(this, Tr.T("Добавить по ссылке"), Tr.T("Magnet-ссылка или адрес .torrent-файла:")).Trim();
        if (link.Length > 0)
            AddLink(link);
    }

    // ------------------------------------------------------------- папки

    /// <summary>Opens a folder, or the folder of a file with the file selected where the shell can.</summary>
    private void OpenInExplorer(string? path)
    {
        // A null or empty path is ignored without any message.
        if (string.IsNullOrEmpty(path))
            return;
        try
        {
            // On Windows, a file is passed with /select so Explorer opens its folder with the file
            // highlighted. Elsewhere, xdg-open gets the file's directory instead.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start("explorer.exe", File.Exists(path) ? $"/select,\"{path}\"" : $"\"{path}\"")?.Dispose();
            else
                Process.Start("xdg-open", $"\"{(File.Exists(path) ? Path.GetDirectoryName(path) : path)}\"")?.Dispose();
        }
        catch (Exception ex)
        {
            // A failure to start the program is both logged and shown.
            Log.Error(Tr.F("Не удалось открыть {0}", path), ex);
            MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    // ------------------------------------------------------------- трей и скорость

    private void OnTrayOpenClick(object? sender, EventArgs e) => RestoreFromTray();

    private void OnTrayMouseDoubleClick(object? sender, MouseEventArgs e)
    {
        // With single-click opening the click already toggled the window.
        if (e.Button == MouseButtons.Left && !_settings.SingleClickTrayOpen)
            ToggleFromTray();
    }

    private void OnTrayBalloonClicked(object? sender, EventArgs e)
    {
        // A click on a balloon opens the window only when ActivateOnBalloonClick is set.
        if (_settings.ActivateOnBalloonClick)
            RestoreFromTray();
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // Visible is checked so that a window already hidden in the tray is not hidden again by
        // later resize events.
        if (WindowState == FormWindowState.Minimized && _settings.MinimizeToTray && Visible)
            HideToTray();
    }

    private void OnTrayDownLimitOpening(object? sender, EventArgs e) => FillSpeedLimits(_trayDownLimit.DropDownItems, download: true);

    private void OnTrayUpLimitOpening(object? sender, EventArgs e) => FillSpeedLimits(_trayUpLimit.DropDownItems, download: false);

    private void ShowSpeedLimitMenu(bool download, Point screen)
    {
        if (_service == null)
            return;
        var menu = new ContextMenuStrip();
        FillSpeedLimits(menu.Items, download);
        // A new menu is made for each click. Its disposal is queued with BeginInvoke, so it runs
        // after the Closed event has finished rather than inside it.
        menu.Closed += (_, _) => BeginInvoke(menu.Dispose);
        menu.Show(screen);
    }

    /// <summary>The speed presets, the current global limit checked; a click sets it.</summary>
    private void FillSpeedLimits(ToolStripItemCollection items, bool download)
    {
        items.Clear();
        if (_service == null)
            return;
        // The current limit decides which preset is checked. A limit that matches no preset leaves
        // every item unchecked.
        int current = download ? _settings.MaxDownloadKBps : _settings.MaxUploadKBps;
        foreach (int kbps in SpeedPresets)
        {
            // A click changes only one direction: choosing a download preset keeps MaxUploadKBps
            // as it is, and the reverse for upload. The settings are read when the item is
            // clicked, not when the menu was filled.
            items.Add(new ToolStripMenuItem(Format.Limit(kbps), null, (_, _) => Run(() => _service!.SetSpeedLimitsAsync(
                download ? kbps : _settings.MaxDownloadKBps, download ? _settings.MaxUploadKBps : kbps)))
            {
                Checked = kbps == current,
            });
        }
    }
}
