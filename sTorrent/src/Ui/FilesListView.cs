using System.Collections;
using System.ComponentModel;
using MonoTorrent;

namespace sTorrent.Ui;

/// <summary>
/// How much of one file is on disk, from the file's own piece bits.
/// </summary>
internal static class FileProgress
{
    /// <summary>Pieces present times the piece length, capped at the file's length.</summary>
    public static long DownloadedBytes(ITorrentManagerFile file, int pieceLength) =>
        Math.Min(file.Length, (long)file.BitField.TrueCount * pieceLength);

    /// <summary>0..100; an empty file counts as complete.</summary>
    public static double DownloadedPercent(ITorrentManagerFile file, int pieceLength) =>
        file.Length == 0 ? 100 : DownloadedBytes(file, pieceLength) * 100.0 / file.Length;
}

/// <summary>
/// The Files tab: rows keep the torrent's order until a column header is clicked, then sort by
/// that column (again to reverse). Row tags are the files; columns are name, size, done, %,
/// priority, pieces.
/// </summary>
[DesignerCategory("Code")]
internal sealed class FilesListView : ListView
{
    private int _sortColumn = -1;
    private bool _descending;

    /// <summary>Piece length of the shown torrent, for sorting by the bytes done.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int PieceLength { get; set; }

    /// <summary>Sorts again after the rows changed; does nothing before a header was clicked.</summary>
    public void ApplySort()
    {
        if (ListViewItemSorter != null) Sort();
    }

    protected override void OnColumnClick(ColumnClickEventArgs e)
    {
        base.OnColumnClick(e);
        _descending = e.Column == _sortColumn && !_descending;
        _sortColumn = e.Column;
        NativeMethods.SetSortArrow(this, _sortColumn, _descending ? SortOrder.Descending : SortOrder.Ascending);
        // Setting the sorter sorts at once.
        if (ListViewItemSorter == null) ListViewItemSorter = new RowComparer(this);
        else Sort();
    }

    private sealed class RowComparer(FilesListView owner) : IComparer
    {
        public int Compare(object? x, object? y)
        {
            var (a, b) = ((ListViewItem)x!, (ListViewItem)y!);
            // A row just added has no tag yet (it is set after Add): compare the texts then.
            int result = a.Tag is ITorrentManagerFile fa && b.Tag is ITorrentManagerFile fb
                ? Comparer.Default.Compare(Key(fa), Key(fb))
                : string.Compare(a.SubItems[owner._sortColumn].Text, b.SubItems[owner._sortColumn].Text, StringComparison.CurrentCultureIgnoreCase);
            // Equal keys keep the name order, so rows do not jump between refreshes.
            if (result == 0) result = string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase);
            return owner._descending ? -result : result;
        }

        private IComparable Key(ITorrentManagerFile f) => owner._sortColumn switch
        {
            1 => f.Length,
            2 => FileProgress.DownloadedBytes(f, owner.PieceLength),
            3 => FileProgress.DownloadedPercent(f, owner.PieceLength),
            4 => (int)f.Priority,
            5 => f.BitField.TrueCount,
            _ => f.Path.ToUpperInvariant(),
        };
    }
}
