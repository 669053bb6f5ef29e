using System.Windows.Forms;
using sTorrent.Core;
using sTorrent.Ui;

namespace sTorrent
{
    /// <summary>Укороченная панель, контекстное меню и столбцы.</summary>
    partial class MainForm
    {
        private readonly ContextMenuStrip _columnsMenu = new();
        private readonly PiecesBar _piecesBar = new() { Dock = DockStyle.Fill };
        private readonly Dictionary<string, Label> _generalValues = new();
        private readonly ImageList _sidebarIcons = new() { ColorDepth = ColorDepth.Depth32Bit };
        private string _labelsSignature = "";
        /// <summary>
        /// Case is ignored, so "Music" and "music" share one collapsed state.
        /// </summary>
        private readonly HashSet<string> _collapsedLabels = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Null until OnShown has started the engine, and again once closing has begun.</summary>
        private TorrentService? _service;
        private readonly AppSettings _settings;
        private readonly bool _startMinimized;
        private readonly string[] _startupArgs;
        private bool _exiting, _exitConfirmed, _peersRefreshing, _updateBusy, _updateDialogOpen, _updateHandedOff;
        private Forms.CreateTorrentForm? _createTorrentForm;
        /// <summary>The torrent the details tabs show.</summary>
        private TorrentItem? _detailsItem;
        private TreeNode _labelsRoot = null!;
        private TreeNode? _dropTarget;
        /// <summary>Data format of the selected TorrentItem[] dragged from the list onto a label.</summary>
        private const string DragFormat = "sTorrent.TorrentItems";
        private Updates.UpdateInfo? _readyUpdate;

        /// <summary>The list header's menu: one checked item per column; the name column always stays.</summary>
        private void SetupColumnsMenu()
        {
            foreach (var column in TorrentListView.AllColumns)
                _columnsMenu.Items.Add(new ToolStripMenuItem(column.MenuTitle, null, OnColumnsMenuClick)
                {
                    Tag = column.Key,
                    Enabled = column.Key != "Name",
                });
            _columnsMenu.Opening += (_, _) =>
            {
                foreach (ToolStripMenuItem item in _columnsMenu.Items)
                    item.Checked = _list.VisibleColumns.Any(c => c.Key == (string)item.Tag!);
            };
        }

        /// <summary>Shows or hides the column; the window state keeps the choice.</summary>
        private void OnColumnsMenuClick(object? sender, EventArgs e)
        {
            string key = (string)((ToolStripItem)sender!).Tag!;
            _list.SaveColumns(_settings.Ui);
            var columns = _settings.Ui.Columns!;
            if (!columns.Remove(key))
                columns.Add(key);
            _list.SetupColumns(_settings.Ui);
            RefreshList();
        }
    }
}
