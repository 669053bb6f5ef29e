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
    }
}
