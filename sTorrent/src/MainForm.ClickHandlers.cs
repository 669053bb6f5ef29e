/*
 * Connects toolbar buttons, menu items and status bar labels to MainForm's command methods, mostly
 * as one-line delegations. Per-torrent commands pass a lambda with the service call to ForSelected
 * or ForAll. Queue buttons map to a QueueMove value. The view toggles set visibility, or collapse
 * a split panel, from the menu item's Checked state.
 */
using sTorrent.Core;
using sTorrent.Ui;
using sTorrent.Updates;

namespace sTorrent
{
    /// <summary>Обработчики кнопок, меню и строки состояния.</summary>
    partial class MainForm
    {
        // --------------------------------------------------- таблица торрентов

        private void OnPauseClick(object? sender, EventArgs e) =>
            ForSelected(t => _service!.PauseAsync(t));

        /// <summary>
        /// The null-forgiving _service! relies on ForEach, which returns before running the lambda
        /// while _service is null.
        /// </summary>
        private void OnStopClick(object? sender, EventArgs e) =>
            ForSelected(t => _service!.StopAsync(t));

        /// <summary>
        /// ForAll copies the service's item list first, so torrents added while the starts are
        /// being awaited are left out.
        /// </summary>
        private void OnStartAllClick(object? sender, EventArgs e) => ForAll(t => _service!.StartAsync(t));
        private void OnStopAllClick(object? sender, EventArgs e) => ForAll(t => _service!.StopAsync(t));

        private void OnQueueTopClick(object? sender, EventArgs e) => MoveSelectedInQueue(QueueMove.Top);
        private void OnQueueUpClick(object? sender, EventArgs e) => MoveSelectedInQueue(QueueMove.Up);
        private void OnQueueDownClick(object? sender, EventArgs e) => MoveSelectedInQueue(QueueMove.Down);
        private void OnQueueBottomClick(object? sender, EventArgs e) => MoveSelectedInQueue(QueueMove.Bottom);

        /// <summary>
        /// Every change to the search text filters the list again.
        /// </summary>
        private void OnSearchTextChanged(object? sender, EventArgs e) => RefreshList();

        // ------------------------------------------------------------- меню

        private void OnCheckUpdatesClick(object? sender, EventArgs e) => CheckForUpdatesAsync(manual: true);
        /// <summary>
        /// Opens the application's data directory in the system file manager.
        /// </summary>
        private void OnDataFolderClick(object? sender, EventArgs e) => OpenInExplorer(AppPaths.DataDirectory);
        private void OnShowToolbarChanged(object? sender, EventArgs e) => _toolbar.Visible = _menuShowToolbar.Checked;

        private void OnStatisticsClick(object? sender, EventArgs e)
        {
            if (_service == null)
                return;

            using var dialog = new Forms.StatisticsForm(_service);
            dialog.ShowDialog(this);
        }

        private void OnShowStatusChanged(object? sender, EventArgs e) =>
            _status.Visible = _menuShowStatus.Checked;

        /// <summary>
        /// The sidebar is Panel1 of _mainSplit, so showing it means un-collapsing that panel. The
        /// details pane is Panel2 of _rightSplit in the same way.
        /// </summary>
        private void OnShowSidebarChanged(object? sender, EventArgs e) =>
            _mainSplit.Panel1Collapsed = !_menuShowSidebar.Checked;

        private void OnShowDetailsChanged(object? sender, EventArgs e) =>
            _rightSplit.Panel2Collapsed = !_menuShowDetails.Checked;

        private void OnAboutClick(object? sender, EventArgs e)
        {
            // The last part is empty for an installed copy. Otherwise it explains that updates are
            // off because the program runs from the build folder.
            MessageBox.Show(this,
                "sTorrent " + AppVersion.Full + "\n\n" + Tr.T("Простой и лёгкий торрент-клиент для Windows. Бесплатный, без рекламы.\n\n") +
                Tr.T("Движок: MonoTorrent (MIT). Установщик: Inno Setup.\n") +
                (_updater.IsInstalled ? "" : Tr.T("Запущена из папки сборки — обновления отключены.")),
                Tr.T("О программе"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // --------------------------------------------------------- строка состояния

        private void OnStatusDownClick(object? sender, EventArgs e) =>
            ShowSpeedLimitMenu(true, System.Windows.Forms.Cursor.Position);

        /// <summary>
        /// false selects the upload limits. The menu opens at the cursor, which is over the clicked
        /// label.
        /// </summary>
        private void OnStatusUpClick(object? sender, EventArgs e) =>
            ShowSpeedLimitMenu(false, System.Windows.Forms.Cursor.Position);

    }
}
