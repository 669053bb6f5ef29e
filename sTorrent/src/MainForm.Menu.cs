/*
 * Holds the menu, toolbar and context-menu handlers, each forwarding to a command method, plus
 * ExitApplication and SetUiEnabled. The constructor disables the controls, and OnShown enables
 * them once the engine is running.
 */
using sTorrent.Core;
using sTorrent.Ui;
using sTorrent.Updates;

namespace sTorrent
{
    /// <summary>Панель инструментов, контекстное меню списка.</summary>
    internal sealed partial class MainForm
    {
        private void ExitApplication()
        {
            // _exiting must be set before Close so that OnFormClosing really closes instead of
            // hiding to the tray.
            _exiting = true;
            Close();
        }

        /// <summary>
        /// The toolbar, list, sidebar and every top menu except "File" follow the flag; "File"
        /// stays enabled, so Exit is always reachable.
        /// </summary>
        private void SetUiEnabled(bool enabled)
        {
            _toolbar.Enabled = enabled;
            _list.Enabled = enabled;
            _sidebar.Enabled = enabled;

            // Меню «Файл» доступно всегда.
            foreach (ToolStripMenuItem item in _menu.Items)
                item.Enabled = enabled || item == _menuFile;
        }

        // ---------------------------------------------------------------- меню

        private void OnAddTorrentClick(object? sender, EventArgs e) => AddTorrentFromFileDialog();
        private void OnAddUrlClick(object? sender, EventArgs e) => AddFromUrlDialog();
        private void OnCreateTorrentClick(object? sender, EventArgs e) => ShowCreateTorrent();
        private void OnExitClick(object? sender, EventArgs e) => ExitApplication();
        private void OnSettingsClick(object? sender, EventArgs e) => ShowSettings();
        private void OnRemoveClick(object? sender, EventArgs e) => RemoveSelected(deleteData: false);
        private void OnRemoveWithDataClick(object? sender, EventArgs e) => RemoveSelected(deleteData: true);
        /// <summary>
        /// The service is dereferenced with !, relying on the UI staying disabled until the engine
        /// has started.
        /// </summary>
        private void OnStartClick(object? sender, EventArgs e) => ForSelected(t => _service!.StartAsync(t));
        private void OnForceStartClick(object? sender, EventArgs e) => ForSelected(t => _service!.ForceStartAsync(t));
    }
}
