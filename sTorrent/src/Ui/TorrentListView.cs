/*
 * Shows torrents as rows in an owner-drawn details list, with columns taken from a static table
 * where each entry gives a torrent's cell text and sort key. SetupColumns builds the headers from
 * saved UI state, and SaveColumns writes widths, on-screen order and sort settings back. Sync is
 * called repeatedly with the visible torrents and the full set; it adds, refreshes or removes rows
 * keyed by TorrentItem, then re-sorts through RowComparer, which reads the list's current sort
 * settings. A selection on rows that get filtered out is remembered and restored when they come
 * back, unless something else has been selected meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using sTorrent.Core;
using MonoTorrent.Client;

namespace sTorrent.Ui;

/// <summary>
/// Makes the Windows Forms designer open this class as code instead of as a design surface.
/// </summary>
[DesignerCategory("Code")]
internal sealed class TorrentListView : ListView
{
    /// <summary>
    /// Hides the inherited method with `new`, so every scaling call in this class goes through
    /// FormSetup's version.
    /// </summary>
    private new int LogicalToDeviceUnits(int value) => FormSetup.LogicalToDeviceUnits(this, value);

    private const HorizontalAlignment R = HorizontalAlignment.Right;

    /// <summary>
    /// Keys are what UiState stores in Columns and ColumnWidths, so renaming a key loses the saved
    /// layout for that column. Widths are logical units and are scaled in SetupColumns. Missing
    /// values get sentinel sort keys: a null Eta sorts as TimeSpan.MaxValue and missing dates as
    /// DateTime.MinValue, so in ascending order unknown ETAs come last and missing dates come
    /// first.
    /// </summary>
    public static readonly TorrentColumn[] AllColumns = new[]
    {
        new TorrentColumn("Name", Tr.T("Имя торрента"), Tr.T("Имя торрента"), 260, i => i.Name, i => i.Name, HorizontalAlignment.Left, true, false),
        new TorrentColumn("Queue", Tr.T("№ в очереди"), "№", 34, i => i.QueuePosition > 0 ? i.QueuePosition.ToString() : "*", i => i.Record.QueueIndex, HorizontalAlignment.Right),
        new TorrentColumn("TotalSize", Tr.T("Общий размер"), Tr.T("Всего"), 75, i => Format.Size(i.TotalSize), i => i.TotalSize, HorizontalAlignment.Right),
        new TorrentColumn("Size", Tr.T("Выбранный размер"), Tr.T("Выбрано"), 75, i => Format.Size(i.SelectedSize), i => i.SelectedSize, HorizontalAlignment.Right),
        new TorrentColumn("Done", Tr.T("Завершено"), Tr.T("Завершено"), 75, i => Format.Size(i.DoneBytes), i => i.DoneBytes, HorizontalAlignment.Right, false, true),
        new TorrentColumn("Downloaded", Tr.T("Загружено"), Tr.T("Загружено"), 75, i => Format.Size(i.Downloaded), i => i.Downloaded, HorizontalAlignment.Right),
        new TorrentColumn("Remaining", Tr.T("Осталось"), Tr.T("Осталось"), 75, i => Format.Size(i.Remaining), i => i.Remaining, HorizontalAlignment.Right),
        new TorrentColumn("Progress", Tr.T("Готово"), Tr.T("Готово"), 100, i => Format.Percent(i.Progress), i => i.Progress, HorizontalAlignment.Left),
        new TorrentColumn("Status", Tr.T("Состояние"), Tr.T("Состояние"), 120, Format.Status, i => Format.Status(i), HorizontalAlignment.Left),
        new TorrentColumn("Seeds", Tr.T("Сиды"), Tr.T("Сиды"), 60, i => Format.PeerCount(i.ConnectedSeeds, i.SwarmSize.Seeds), i => i.ConnectedSeeds, HorizontalAlignment.Right),
        new TorrentColumn("Peers", Tr.T("Пиры"), Tr.T("Пиры"), 60, i => Format.PeerCount(i.ConnectedLeechers, i.SwarmSize.Leechers), i => i.ConnectedLeechers, HorizontalAlignment.Right),
        new TorrentColumn("SeedsPeers", Tr.T("Сиды/пиры"), Tr.T("Сиды/пиры"), 70, i => Format.Ratio(SeedsPerPeer(i)), i => SeedsPerPeer(i), HorizontalAlignment.Right, false, true),
        new TorrentColumn("Down", Tr.T("Приём"), Tr.T("Приём"), 80, i => Format.Speed(i.DownloadRate), i => i.DownloadRate, HorizontalAlignment.Right),
        new TorrentColumn("Up", Tr.T("Скорость отдачи"), Tr.T("Отдача"), 80, i => Format.Speed(i.UploadRate), i => i.UploadRate, HorizontalAlignment.Right),
        new TorrentColumn("Eta", Tr.T("Время"), Tr.T("Время"), 70, i => Format.Eta(i.Eta), i => i.Eta ?? TimeSpan.MaxValue, HorizontalAlignment.Right),
        new TorrentColumn("Uploaded", Tr.T("Отдано"), Tr.T("Отдано"), 75, i => Format.Size(i.Uploaded), i => i.Uploaded, HorizontalAlignment.Right),
        new TorrentColumn("Ratio", Tr.T("Коэффициент"), Tr.T("Коэфф."), 60, i => Format.Ratio(i.Ratio), i => i.Ratio, HorizontalAlignment.Right),
        new TorrentColumn("Availability", Tr.T("Доступность"), Tr.T("Доступн."), 70, i => i.Availability < 0 ? "" : Format.Ratio(i.Availability), i => i.Availability, HorizontalAlignment.Right),
        new TorrentColumn("Label", Tr.T("Метка"), Tr.T("Метка"), 110, i => i.Label, i => i.Label, HorizontalAlignment.Left, true, false),
        new TorrentColumn("Added", Tr.T("Добавлен"), Tr.T("Добавлен"), 110, i => Format.Date(i.Record.AddedOn), i => i.Record.AddedOn, HorizontalAlignment.Left, true, false),
        new TorrentColumn("Completed", Tr.T("Завершён"), Tr.T("Завершён"), 110, i => Format.Date(i.Record.CompletedOn), i => i.Record.CompletedOn ?? DateTime.MinValue, HorizontalAlignment.Left),
        new TorrentColumn("Tracker", Tr.T("Трекер"), Tr.T("Трекер"), 200, i => PeerDisplay.MaskTracker(i.ActiveTracker.Url), i => i.ActiveTracker.Url, HorizontalAlignment.Left, false, true),
        new TorrentColumn("UpLimit", Tr.T("Лимит отдачи"), Tr.T("Лимит отд."), 75, i => Format.Limit(i.Record.MaxUploadKBps), i => i.Record.MaxUploadKBps, HorizontalAlignment.Right, false, false),
        new TorrentColumn("DownLimit", Tr.T("Лимит загрузки"), Tr.T("Лимит загр."), 75, i => Format.Limit(i.Record.MaxDownloadKBps), i => i.Record.MaxDownloadKBps, HorizontalAlignment.Right, false, false),
        new TorrentColumn("TrackerStatus", Tr.T("Состояние трекера"), Tr.T("Сост. трекера"), 110, i => i.ActiveTracker.Status, i => i.ActiveTracker.Status, HorizontalAlignment.Left),
        new TorrentColumn("Debug", Tr.T("Отладка"), Tr.T("Отладка"), 200, DebugText, DebugText, HorizontalAlignment.Left, false, true),
        new TorrentColumn("LastActive", Tr.T("Последний активный"), Tr.T("Посл. активн."), 90, LastActiveText, i => i.Record.LastActive ?? DateTime.MinValue, HorizontalAlignment.Right, false, true),
        new TorrentColumn("Elapsed", Tr.T("Прошло"), Tr.T("Прошло"), 80, i => Format.Duration(TimeSpan.FromSeconds(i.Record.ActiveSeconds)), i => i.Record.ActiveSeconds, HorizontalAlignment.Right, false, true),
        new TorrentColumn("Episode", Tr.T("Эпизод"), Tr.T("Эпизод"), 70, i => MediaInfo.Episode(i.Name), i => MediaInfo.Episode(i.Name), HorizontalAlignment.Left, false, false),
        new TorrentColumn("Format", Tr.T("Формат"), Tr.T("Формат"), 100, i => MediaInfo.Format(i.Name), i => MediaInfo.Format(i.Name), HorizontalAlignment.Left, false, false),
        new TorrentColumn("Codec", Tr.T("Кодек"), Tr.T("Кодек"), 60, i => MediaInfo.VideoCodec(i.Name), i => MediaInfo.VideoCodec(i.Name), HorizontalAlignment.Left, false, false),
        new TorrentColumn("Path", Tr.T("Папка"), Tr.T("Папка"), 220, i => i.SavePath, i => i.SavePath, HorizontalAlignment.Left, false, true),
    };

    /// <summary>
    /// Holds only the rows currently shown; Sync adds and removes entries in step with Items.
    /// </summary>
    private readonly Dictionary<TorrentItem, ListViewItem> _rows = [];
    /// <summary>
    /// Torrents that were selected when Sync filtered out their rows, kept so their selection can
    /// be restored.
    /// </summary>
    private readonly HashSet<TorrentItem> _hiddenSelected = [];
    /// <summary>
    /// Ordered as the headers were created, so index i matches both Columns[i] and each row's
    /// SubItems[i].
    /// </summary>
    private TorrentColumn[] _columns = [];
    private int _iconSize = 16;
    /// <summary>
    /// Set during Sync so that selection changes caused by removing rows do not clear
    /// _hiddenSelected.
    /// </summary>
    private bool _syncing;

    public string SortColumn { get; private set; } = "Added";
    /// <summary>
    /// With OwnerDraw on, OnDrawSubItem paints every cell. Because HideSelection is off, selected
    /// rows stay visible when the list loses focus, and they are drawn grey in that case. Column
    /// reordering makes DisplayIndex differ from the Columns index, which SaveColumns relies on.
    /// </summary>
    public TorrentListView()
    {
        View = View.Details;
        FullRowSelect = true;
        HideSelection = false;
        OwnerDraw = true;
        DoubleBuffered = true;
        AllowColumnReorder = true;
        NativeMethods.UseExplorerTheme(this);
    }
    public TorrentColumn[] VisibleColumns => _columns;
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool AlternateRowColors { get; set; }
    public bool SortDescending { get; private set; }
    public IEnumerable<TorrentItem> SelectedTorrents => SelectedItems.Cast<ListViewItem>().Select(r => (TorrentItem)r.Tag!);
    /// <summary>
    /// Uses the focused row only if it is also selected, otherwise falls back to the first selected
    /// row; the result is null when nothing is selected.
    /// </summary>
    public TorrentItem? FocusedTorrent => (FocusedItem is { Selected: true } ? FocusedItem : SelectedItems.Cast<ListViewItem>().FirstOrDefault())?.Tag as TorrentItem;
    public IReadOnlyCollection<TorrentItem> HiddenSelection => _hiddenSelected;

    /// <summary>Whether a screen point lies on the column header: above the first row shown, or
    /// anywhere on an empty list.</summary>
    public bool HeaderContains(Point screenPoint)
    {
        var point = PointToClient(screenPoint);
        return ClientRectangle.Contains(point) && point.Y < (TopItem?.Bounds.Top ?? int.MaxValue);
    }

    public static List<string> DefaultColumns()
        => AllColumns.Where(c => c.VisibleByDefault).Select(c => c.Key).ToList();

    public void SetupColumns(UiState ui)
    {
        _iconSize = LogicalToDeviceUnits(16);
        var keys = ui.Columns ?? DefaultColumns();
        // Name is forced to the front because the state icon is drawn in that column. When
        // ui.Columns is set, this inserts into that stored list itself.
        if (!keys.Contains("Name"))
            keys.Insert(0, "Name");
        // Unknown keys are dropped and duplicates keep their first position: ["Size", "Bogus",
        // "Name", "Size"] becomes Size, Name.
        _columns = keys
            .Select(k => AllColumns.FirstOrDefault(c => c.Key == k))
            .OfType<TorrentColumn>()
            .DistinctBy(c => c.Key)
            .ToArray();
        BeginUpdate();
        Columns.Clear();
        foreach (var column in _columns)
        {
            // Saved widths are already in device pixels and are used unchanged; only table
            // defaults are scaled.
            var width = ui.ColumnWidths.TryGetValue(column.Key, out var saved)
                ? saved : LogicalToDeviceUnits(column.Width);
            Columns.Add(new ColumnHeader
            {
                Text = column.Title,
                Width = width,
                TextAlign = column.Key == "Name" ? HorizontalAlignment.Left : column.Align,
                Tag = column,
            });
        }
        // Existing rows are discarded because their subitem count matched the old columns, so the
        // next Sync rebuilds every row.
        Items.Clear();
        _rows.Clear();
        EndUpdate();
        SortColumn = ui.SortColumn;
        SortDescending = ui.SortDescending;
        ListViewItemSorter = new RowComparer(this);
        UpdateSortArrow();
    }

    public void SaveColumns(UiState ui)
    {
        // Widths are stored under column keys, so a hidden column's last width stays in the
        // dictionary.
        foreach (ColumnHeader header in Columns)
            ui.ColumnWidths[((TorrentColumn)header.Tag!).Key] = header.Width;
        // Ordering by DisplayIndex keeps the user's drag order, and the next SetupColumns rebuilds
        // the headers in that order.
        ui.Columns = Columns.Cast<ColumnHeader>()
            .OrderBy(h => h.DisplayIndex)
            .Select(h => ((TorrentColumn)h.Tag!).Key)
            .ToList();
        ui.SortColumn = SortColumn;
        ui.SortDescending = SortDescending;
    }

    /// <summary>
    /// `all` is used only to forget remembered selections of torrents that no longer exist.
    /// </summary>
    public void Sync(IEnumerable<TorrentItem> visible, IReadOnlyCollection<TorrentItem> all)
    {
        var wanted = visible.ToHashSet();
        var structural = false;
        _syncing = true;
        BeginUpdate();
        try
        {
            _hiddenSelected.RemoveWhere(i => !all.Contains(i));
            // Iterates over a copy because _rows is changed inside the loop.
            foreach (var (item, row) in _rows.Where(p => !wanted.Contains(p.Key)).ToList())
            {
                if (row.Selected)
                    _hiddenSelected.Add(item);
                Items.Remove(row);
                _rows.Remove(item);
                structural = true;
            }
            // Read before rows come back, so reselecting one remembered row does not stop the rest.
            var nothingSelected = SelectedItems.Count == 0;
            foreach (var item in wanted)
            {
                if (!_rows.TryGetValue(item, out var row))
                {
                    row = new ListViewItem { Tag = item };
                    // A new ListViewItem already has one subitem (its own text), so one more is
                    // added for each further column.
                    for (var i = 1; i < _columns.Length; i++)
                        row.SubItems.Add("");
                    _rows[item] = row;
                    Fill(row, item);
                    Items.Add(row);
                    // A remembered torrent leaves the set when its row returns, whether or not it
                    // gets reselected.
                    if (_hiddenSelected.Remove(item) && nothingSelected)
                    {
                        row.Selected = true;
                        row.Focused = true;
                    }
                    structural = true;
                }
                else
                {
                    Fill(row, item);
                }
            }
            var sortColumn = _columns.FirstOrDefault(c => c.Key == SortColumn);
            // Sorts when rows were added or removed, or when the sort column is dynamic or not
            // shown (a null column counts as dynamic). Sorting by Name with only text refreshes
            // skips the sort, while sorting by Done always re-sorts.
            if (structural || sortColumn?.Dynamic != false)
                Sort();
        }
        finally
        {
            EndUpdate();
            _syncing = false;
        }
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
        // A user selection made while rows are visible replaces any remembered hidden selection;
        // clearing the selection leaves it in place.
        if (!_syncing && SelectedItems.Count > 0)
            _hiddenSelected.Clear();
        base.OnSelectedIndexChanged(e);
    }

    /// <summary>
    /// Writes a cell only when its text differs, so refreshes with unchanged values leave subitems
    /// as they are.
    /// </summary>
    private void Fill(ListViewItem row, TorrentItem item)
    {
        for (var i = 0; i < _columns.Length; i++)
        {
            var text = _columns[i].Text(item);
            if (row.SubItems[i].Text != text)
                row.SubItems[i].Text = text;
        }
    }

    protected override void OnColumnClick(ColumnClickEventArgs e)
    {
        base.OnColumnClick(e);
        // e.Column indexes Columns in creation order, not display order, so the key comes from the
        // header's Tag.
        var key = ((TorrentColumn)Columns[e.Column].Tag!).Key;
        // Clicking the current sort column flips the direction; clicking any other column sorts by
        // it ascending.
        if (key == SortColumn)
        {
            SortDescending = !SortDescending;
        }
        else
        {
            SortColumn = key;
            SortDescending = false;
        }
        UpdateSortArrow();
        Sort();
    }

    private void UpdateSortArrow()
    {
        // The native header arrow needs a window handle, so before one exists the call is repeated
        // once the handle is created.
        if (!IsHandleCreated)
        {
            HandleCreated += (_, _) => UpdateSortArrow();
            return;
        }
        var index = Array.FindIndex(_columns, c => c.Key == SortColumn);
        NativeMethods.SetSortArrow(this, index, SortDescending ? SortOrder.Descending : SortOrder.Ascending);
    }

    protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
    {
        // Headers are left to the system to draw.
        e.DrawDefault = true;
    }

    /// <summary>
    /// Left empty so that rows are painted only cell by cell in OnDrawSubItem.
    /// </summary>
    protected override void OnDrawItem(DrawListViewItemEventArgs e)
    {
    }

    protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
    {
        if (e.Item is null || e.SubItem is null || e.Header is null) return;
        var item = (TorrentItem)e.Item.Tag!;
        var column = (TorrentColumn)e.Header.Tag!;
        var bounds = e.Bounds;
        var selected = e.Item.Selected;
        var focused = Focused;
        // A selected row uses the highlight color when the list has focus and light grey when it
        // does not. Unselected odd rows get a tint only when AlternateRowColors is on.
        var background = selected
            ? (focused ? SystemColors.Highlight : Color.FromArgb(217, 217, 217))
            : AlternateRowColors && e.ItemIndex % 2 == 1 ? Color.FromArgb(243, 246, 250) : BackColor;
        var foreground = selected && focused ? SystemColors.HighlightText : ForeColor;
        using (var brush = new SolidBrush(background))
            e.Graphics.FillRectangle(brush, bounds);
        if (column.Key == "Progress")
        {
            DrawProgress(e.Graphics, bounds, item, selected && focused);
            return;
        }
        // Leaves 4 logical pixels of padding on each side of the text.
        var textBounds = Rectangle.Inflate(bounds, -LogicalToDeviceUnits(4), 0);
        if (column.Key == "Name")
        {
            var icon = Icons.Get(Icons.ForState(item), _iconSize);
            // Centers the icon vertically: a 20-pixel row with a 16-pixel icon puts the icon 2
            // pixels below the row top.
            var iconTop = bounds.Top + (bounds.Height - _iconSize) / 2;
            e.Graphics.DrawImage(icon, bounds.Left + LogicalToDeviceUnits(4), iconTop, _iconSize, _iconSize);
            // Text starts after the 4-pixel margin, the icon and a 4-pixel gap. At 100% scaling a
            // 260-wide cell leaves 260 - 16 - 10 = 234 pixels for text, and the width never goes
            // below 0.
            textBounds = new Rectangle(bounds.Left + _iconSize + LogicalToDeviceUnits(8), bounds.Top,
                Math.Max(0, bounds.Width - _iconSize - LogicalToDeviceUnits(10)), bounds.Height);
        }
        const TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis;
        var textFlags = flags | (column.Align == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left);
        // Error status text is drawn red unless the row is shown with the focused highlight, where
        // it would clash.
        if (item.IsError && column.Key == "Status" && !(selected && focused))
            foreground = Color.FromArgb(200, 40, 40);
        TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, textBounds, foreground, textFlags);
    }

    private void DrawProgress(Graphics g, Rectangle bounds, TorrentItem item, bool highlighted)
    {
        // Insets the bar by 3 pixels and skips drawing when too little space is left for a visible
        // bar.
        var bar = Rectangle.Inflate(bounds, -LogicalToDeviceUnits(3), -LogicalToDeviceUnits(3));
        if (bar.Width <= 2 || bar.Height <= 2) return;
        var checking = item.State is TorrentState.Hashing or TorrentState.HashingPaused;
        // While the torrent is hashing, the bar shows the manager's own Progress instead of the
        // item's.
        var progress = checking ? item.Manager.Progress : item.Progress;
        // Color precedence is error, then hashing, then complete, then stopped or paused, then
        // active.
        var color = item.IsError ? Color.FromArgb(215, 70, 60) :
                    checking ? Color.FromArgb(230, 170, 40) :
                    item.IsComplete ? Color.FromArgb(80, 185, 70) :
                    item.State is TorrentState.Stopped or TorrentState.Paused ? Color.FromArgb(150, 165, 180) :
                    Color.FromArgb(60, 140, 220);
        using (var track = new SolidBrush(Color.FromArgb(235, 235, 235)))
            g.FillRectangle(track, bar);
        var fill = bar;
        // Progress is a 0 to 100 percentage, and clamping keeps the fill inside the track: a
        // 100-pixel bar at 37.4 fills 37 pixels.
        fill.Width = (int)Math.Round(bar.Width * Math.Clamp(progress, 0, 100) / 100);
        using (var brush = new SolidBrush(color))
            g.FillRectangle(brush, fill);
        // Width and height minus one keep the one-pixel outline inside the bar's rectangle.
        using (var border = new Pen(Color.FromArgb(180, 180, 180)))
            g.DrawRectangle(border, bar.X, bar.Y, bar.Width - 1, bar.Height - 1);
        TextRenderer.DrawText(g, Format.Percent(progress), Font, bar, Color.Black,
            TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // Repaints only the row under the cursor instead of the whole list.
        if (GetItemAt(e.X, e.Y) is { } row) Invalidate(row.Bounds);
    }

    /// <summary>
    /// Colors of selected rows depend on whether the list has focus, so a focus change repaints
    /// everything.
    /// </summary>
    protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
    protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }

    /// <summary>
    /// Reads the owner's sort column and direction on every comparison, so calling Sort after
    /// changing them uses the new settings.
    /// </summary>
    private sealed class RowComparer(TorrentListView owner) : IComparer
    {
        public int Compare(object? x, object? y)
        {
            var a = (TorrentItem)((ListViewItem)x!).Tag!;
            var b = (TorrentItem)((ListViewItem)y!).Tag!;
            // When the sort column is not among the visible columns, rows are ordered by the first
            // table entry, Name.
            var column = owner._columns.FirstOrDefault(c => c.Key == owner.SortColumn) ?? AllColumns[0];
            // String keys compare case-insensitively in the current culture; other keys go through
            // Comparer.Default.
            var result = column.SortKey(a) is string left && column.SortKey(b) is string right
                ? string.Compare(left, right, StringComparison.CurrentCultureIgnoreCase)
                : Comparer.Default.Compare(column.SortKey(a), column.SortKey(b));
            // Ties are broken by name. Since the sign is flipped afterwards, descending order also
            // reverses the names among equal keys.
            if (result == 0) result = string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
            return owner.SortDescending ? -result : result;
        }
    }

    /// <summary>
    /// A negative swarm seed count is treated as unknown, and connected counts are used instead.
    /// Ten seeds and four peers give 2.5; with zero peers, the seed count itself is returned, so
    /// ten seeds give 10.
    /// </summary>
    private static double SeedsPerPeer(TorrentItem i)
    {
        var (seeds, peers) = i.SwarmSize;
        if (seeds < 0)
        {
            seeds = i.ConnectedSeeds;
            peers = i.ConnectedLeechers;
        }
        return peers > 0 ? (double)seeds / peers : seeds;
    }

    /// <summary>
    /// Shows "now" while anything is transferring, otherwise the time since LastActive, and an
    /// empty string if the torrent was never active.
    /// </summary>
    private static string LastActiveText(TorrentItem i) =>
        i.DownloadRate + i.UploadRate > 0
        ? Tr.T("сейчас")
        : i.Record.LastActive is { } last
        ? Format.Duration(DateTime.Now - last)
        : "";

    /// <summary>
    /// Serves as both cell text and sort key, so this column sorts by state name first.
    /// </summary>
    private static string DebugText(TorrentItem i)
    {
        var text = $"{i.State}{(i.IsQueued ? " в очереди" : "")}{(i.Record.ForceStart ? " принуд." : "")} ";
        text += Tr.F("очередь={0} ошибок хеша={1}{2}", i.Record.QueueIndex, i.Manager.HashFails,
            i.LastError is null ? "" : " " + i.LastError);
        return text;
    }
}
