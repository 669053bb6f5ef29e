/*
 * Keeps MainForm's display in step with the torrent service and saves the window layout between
 * runs. RefreshAll pushes the service state into the list, sidebar, details, toolbar and status
 * bar. Run calls it after every command, whether the command failed or not. RestoreWindowState
 * reads the UiState written by SaveWindowState and rejects bounds and splitter positions that no
 * longer fit. The tray methods hide the window behind the notification icon and bring it back.
 */
using MonoTorrent.Dht;
using sTorrent.Core;
using sTorrent.Ui;

namespace sTorrent;

/// <summary>Обновление окна, его состояние между запусками и трей.</summary>
internal sealed partial class MainForm
{
    /// <summary>
    /// new hides the inherited LogicalToDeviceUnits, so calls inside this class go to FormSetup.
    /// </summary>
    private new int LogicalToDeviceUnits(int value) => FormSetup.LogicalToDeviceUnits(this, value);

    // ------------------------------------------------------------- обновление

    /// <summary>Everything the window shows, brought up to date: list, sidebar, details, toolbar, status bar.</summary>
    private void RefreshAll()
    {
        // Nothing can be shown before a service exists.
        if (_service == null)
            return;
        RefreshList();
        RefreshSidebar();
        RefreshDetails();
        UpdateToolbarState();
        RefreshStatusBar();
    }

    /// <summary>The list shows the torrents of the selected category whose name contains the search text.</summary>
    private void RefreshList()
    {
        if (_service == null)
            return;
        string search = _search.Text.Trim();
        Category category = SelectedCategory;
        // The match uses the current culture and ignores case, so "movie" finds "Holiday Movie". A
        // blank search matches every torrent in the category.
        _list.Sync(_service.Items.Where(i => Matches(i, category)
            && (search.Length == 0 || i.Name.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0)), _service.Items);
    }

    /// <summary>Commands on torrents are enabled only while torrents are selected.</summary>
    private void UpdateToolbarState()
    {
        // Counts the rows selected in the list control itself.
        bool any = _service != null && _list.SelectedItems.Count > 0;
        foreach (var button in new[] { _btnRemove, _btnStart, _btnPause, _btnStop, _btnUp, _btnDown })
            button.Enabled = any;
    }

    private void RefreshStatusBar()
    {
        // The ! relies on the caller having checked _service, as RefreshAll does.
        var service = _service!;
        // The totals cover every torrent, not only those the current filter shows.
        long down = service.Items.Sum(i => i.DownloadRate);
        long up = service.Items.Sum(i => i.UploadRate);
        _statusDown.Text = Tr.F("Загрузка: {0}", Format.SpeedAlways(down))
            + (_settings.LimitsInStatusBar ? " [" + Format.Limit(service.EffectiveDownloadKBps) + "]" : "");
        _statusUp.Text = Tr.F("Отдача: {0}", Format.SpeedAlways(up))
            + (_settings.LimitsInStatusBar ? " [" + Format.Limit(service.EffectiveUploadKBps) + "]" : "");
        _statusDht.Text = (_settings.EnableDht
                ? Tr.F("DHT: {0}", service.Engine.Dht.State == DhtState.Ready ? Tr.T("подключена") : Tr.T("подключение…"))
                : Tr.T("DHT выключена"))
            + " · " + Tr.F("порт {0}", service.ActivePort);

        // An exceeded transfer cap takes priority over any schedule message. A schedule mode not
        // listed gives an empty string, which hides the label.
        string mode = service.TransferCapExceeded ? Tr.T("Достигнут предел передачи")
            : service.CurrentSchedule switch
            {
                ScheduleMode.Stop => Tr.T("Расписание: стоп"),
                ScheduleMode.SeedOnly => Tr.T("Расписание: только раздача"),
                ScheduleMode.Limited => Tr.T("Расписание: ограничение скорости"),
                _ => "",
            };
        _statusMode.Text = mode;
        _statusMode.Visible = mode.Length > 0;
        _statusDisk.Text = Tr.T("Диск не успевает");
        // The text is set every time, but the label shows only while the service reports disk
        // overload.
        _statusDisk.Visible = service.DiskLoad.Overloaded;

        // The graph receives one sample per status bar refresh.
        _speedGraph.Add(down, up);
        if (_settings.SpeedInTitle)
            Text = $"↓ {Format.SpeedAlways(down)} ↑ {Format.SpeedAlways(up)} — {AppTitle}";
    }

    private void OnTorrentCompleted(TorrentItem item)
    {
        // A balloon needs a visible tray icon, so completion is silent while the icon is hidden.
        // The tip is requested for 5000 ms.
        if (_settings.NotifyOnComplete && _tray.Visible)
            _tray.ShowBalloonTip(5000, Tr.T("Загрузка завершена"), item.Name, ToolTipIcon.Info);
    }

    // ------------------------------------------------------------- состояние окна

    private void RestoreWindowState()
    {
        UiState ui = _settings.Ui;
        // The list pattern matches exactly four numbers. Any other length keeps the default
        // position.
        if (ui.WindowBounds is [var x, var y, var width, var height])
        {
            var bounds = new Rectangle(x, y, width, height);
            // Bounds left on a screen that is gone are not taken, so the window never opens off-screen.
            if (Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(bounds)))
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = bounds;
            }
        }
        if (ui.Maximized)
            WindowState = FormWindowState.Maximized;
        // A saved position is applied only when it lies strictly between the two panels' minimum
        // sizes for the current size. With both minimums at 25 and a width of 800, only 26 to 774
        // is accepted.
        if (ui.SidebarWidth > _mainSplit.Panel1MinSize && ui.SidebarWidth < _mainSplit.Width - _mainSplit.Panel2MinSize)
            _mainSplit.SplitterDistance = ui.SidebarWidth;
        if (ui.DetailsSplitter > _rightSplit.Panel1MinSize && ui.DetailsSplitter < _rightSplit.Height - _rightSplit.Panel2MinSize)
            _rightSplit.SplitterDistance = ui.DetailsSplitter;
        _menuShowToolbar.Checked = ui.ShowToolbar;
        _menuShowStatus.Checked = ui.ShowStatus;
        _menuShowSidebar.Checked = ui.ShowSidebar;
        _menuShowDetails.Checked = ui.ShowDetails;
        _list.SetupColumns(ui);
    }

    private void SaveWindowState()
    {
        UiState ui = _settings.Ui;
        // While the window is maximized or minimized, RestoreBounds gives its normal-size
        // rectangle, so the next run does not open at full-screen size.
        Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
        ui.WindowBounds = [bounds.X, bounds.Y, bounds.Width, bounds.Height];
        ui.Maximized = WindowState == FormWindowState.Maximized;
        ui.SidebarWidth = _mainSplit.SplitterDistance;
        ui.DetailsSplitter = _rightSplit.SplitterDistance;
        ui.ShowToolbar = _menuShowToolbar.Checked;
        ui.ShowStatus = _menuShowStatus.Checked;
        ui.ShowSidebar = _menuShowSidebar.Checked;
        ui.ShowDetails = _menuShowDetails.Checked;
        _list.SaveColumns(ui);
        // All the UI state above is written to disk together with the other settings.
        _settings.Save();
    }

    // ------------------------------------------------------------- трей

    private void HideToTray()
    {
        // The icon is the only way back while the window is hidden.
        _tray.Visible = true;
        Hide();
    }

    private void RestoreFromTray()
    {
        Show();
        if (WindowState == FormWindowState.Minimized)
            WindowState = FormWindowState.Normal;
        Activate();
        // After restoring, the icon stays only if the ShowTrayIcon setting keeps it shown.
        _tray.Visible = _settings.ShowTrayIcon;
    }

    private void ToggleFromTray()
    {
        // A window that is visible but minimized counts as hidden, so toggling restores it.
        if (Visible && WindowState != FormWindowState.Minimized)
            HideToTray();
        else
            RestoreFromTray();
    }

    // ------------------------------------------------------------- помощники

    private static bool IsMagnet(string text) => text.StartsWith("magnet:?", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only absolute http and https addresses count. Other schemes and relative text do not.
    /// </summary>
    private static bool IsHttp(string text) =>
        Uri.TryCreate(text, UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    /// <summary>Runs a command; its failure is logged and shown, and the window is refreshed either way.</summary>
    private async void Run(Func<Task> action)
    {
        // Callers do not await Run because it is async void, so failures have to be caught here to
        // stay out of the message loop.
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            Log.Error(Tr.T("Ошибка"), ex);
            MessageBox.Show(this, ex.Message, "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        // Runs after both success and failure, so the window shows whatever part of the command
        // took effect.
        RefreshAll();
    }

    /// <summary>A torrent added while a label is selected in the sidebar takes that label.</summary>
    private string DefaultLabelForNewTorrent() =>
        SelectedCategory.Kind == CategoryKind.Label ? SelectedCategory.Label : "";
}
