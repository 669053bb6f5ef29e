/*
 * Builds the Folders settings page from two group boxes of checkbox-and-path rows, and copies each
 * control to and from an AppSettings instance. The constructor lays the rows out top to bottom by
 * passing one running y offset through AddFolder and AddCheck. Each of these moves y down by a
 * fixed step, so the order of the calls sets the order on screen. LoadSettings fills all thirteen
 * controls from the settings, and SaveSettings writes the same thirteen back in the same order,
 * trimming the paths.
 */
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages;

/// <summary>
/// «Папки»: куда сохраняются и переносятся загрузки, где хранятся .torrent-файлы
/// и из какой папки они подхватываются автоматически.
/// </summary>
internal sealed class FoldersPage : SettingsPage
{
    private readonly CheckBox _useDownload;
    private readonly TextBox _download;
    private readonly CheckBox _moveCompleted;
    private readonly TextBox _completed;
    private readonly CheckBox _labelFolders;
    private readonly CheckBox _moveOnLabel;
    private readonly CheckBox _storeTorrents;
    private readonly TextBox _torrents;
    private readonly CheckBox _moveTorrents;
    private readonly TextBox _completedTorrents;
    private readonly CheckBox _autoLoad;
    private readonly TextBox _autoLoadFolder;
    private readonly CheckBox _autoLoadDelete;

    public FoldersPage()
    {
        // Layout stays suspended while the controls are added, and it is resumed at the end
        // without forcing a layout pass.
        SuspendLayout();
        var data = new GroupBox { Text = Tr.T("Расположение загружаемых файлов"), Location = new Point(0, 0), Size = new Size(GroupWidth, 184) };
        // y is the top of the next row inside the group. AddFolder uses 54 pixels and AddCheck
        // uses 24, so the rows here start at 20, 74, 128 and 152, and y ends at 176, inside a box
        // 184 pixels tall.
        int y = 20;
        (_useDownload, _download) = AddFolder(data, ref y, Tr.T("Помещать новые загрузки в:"));
        (_moveCompleted, _completed) = AddFolder(data, ref y, Tr.T("Перемещать завершённые загрузки в:"));
        _labelFolders = AddCheck(data, ref y, 10, Tr.T("Раскладывать загрузки по папкам меток"));
        _moveOnLabel = AddCheck(data, ref y, 10, Tr.T("Перемещать файлы при смене метки"));

        // Placed at y 192, which is the first group's 184-pixel height plus an 8-pixel gap.
        var torrents = new GroupBox { Text = Tr.T("Расположение .torrent-файлов"), Location = new Point(0, 192), Size = new Size(GroupWidth, 212) };
        // The offset is reset for the second group. Its folder rows land at 20, 74 and 128, the
        // delete option at 182, and y ends at 206 inside a box 212 pixels tall.
        y = 20;
        (_storeTorrents, _torrents) = AddFolder(torrents, ref y, Tr.T("Хранить .torrent-файлы в:"));
        (_moveTorrents, _completedTorrents) = AddFolder(torrents, ref y, Tr.T("Перемещать .torrent завершённых заданий в:"));
        (_autoLoad, _autoLoadFolder) = AddFolder(torrents, ref y, Tr.T("Автоматически загружать .torrent-файлы из:"));
        // Indented to x 28, level with the path boxes, so the option sits under the auto-load row
        // it belongs to.
        _autoLoadDelete = AddCheck(torrents, ref y, 28, Tr.T("Удалять загруженные .torrent-файлы"));
        // The delete option only means something while the watched folder is on.
        EnableWhen(_autoLoad, _autoLoadDelete);

        Controls.AddRange([data, torrents]);
        Name = "FoldersPage";
        Size = new Size(520, 420);
        ResumeLayout(false);
    }

    /// <summary>
    /// Флажок на всю ширину группы, под ним путь и кнопка «…»; путь и кнопка доступны,
    /// только пока флажок включён.
    /// </summary>
    private (CheckBox Box, TextBox Path) AddFolder(GroupBox group, ref int y, string text)
    {
        var box = AddCheck(group, ref y, 10, text);
        // The path box starts at x 28 and stops 46 pixels short of the group width, which leaves
        // room for the 32-pixel browse button at GroupWidth - 42.
        var path = new TextBox { Location = new Point(28, y), Size = new Size(GroupWidth - 28 - 46, 23) };
        // One pixel higher and two pixels taller than the 23-pixel text box, so the button lines
        // up with it.
        var browse = new Button { Text = "…", Location = new Point(GroupWidth - 42, y - 1), Size = new Size(32, 25), UseVisualStyleBackColor = true };
        // Each button captures its own path box, so a chosen folder fills only that row.
        browse.Click += (_, _) => BrowseFolder(path);
        group.Controls.AddRange([path, browse]);
        EnableWhen(box, path, browse);
        // Steps past the 23-pixel path box plus spacing, ready for the next row.
        y += 30;
        return (box, path);
    }

    private static CheckBox AddCheck(GroupBox group, ref int y, int x, string text)
    {
        var box = new CheckBox { Text = text, AutoSize = true, Location = new Point(x, y), UseVisualStyleBackColor = true };
        group.Controls.Add(box);
        // Each checkbox takes 24 pixels. y is passed by ref so the caller's running offset moves
        // on.
        y += 24;
        return box;
    }

    /// <summary>
    /// Path boxes are filled whatever their checkbox says, so a stored path shows even while its
    /// option is off.
    /// </summary>
    protected override void LoadSettings(AppSettings s)
    {
        _useDownload.Checked = s.UseDownloadDirectory;
        _download.Text = s.DownloadDirectory;
        _moveCompleted.Checked = s.MoveCompleted;
        _completed.Text = s.MoveCompletedDirectory;
        _labelFolders.Checked = s.UseLabelFolders;
        _moveOnLabel.Checked = s.MoveOnLabelChange;
        _storeTorrents.Checked = s.StoreTorrentFiles;
        _torrents.Text = s.StoreTorrentFilesDirectory;
        _moveTorrents.Checked = s.MoveCompletedTorrentFiles;
        _completedTorrents.Text = s.MoveCompletedTorrentFilesDirectory;
        _autoLoad.Checked = s.AutoLoadTorrents;
        _autoLoadFolder.Text = s.AutoLoadDirectory;
        _autoLoadDelete.Checked = s.AutoLoadDelete;
    }

    /// <summary>
    /// Paths are trimmed here; SettingsForm.Validate then checks every path whose flag is on.
    /// A path is kept even when its flag is off, so switching the flag back restores it.
    /// </summary>
    public override void SaveSettings(AppSettings s)
    {
        s.UseDownloadDirectory = _useDownload.Checked;
        // Trim removes stray spaces around a typed or pasted path, and a box holding only blanks
        // becomes an empty string.
        s.DownloadDirectory = _download.Text.Trim();
        s.MoveCompleted = _moveCompleted.Checked;
        s.MoveCompletedDirectory = _completed.Text.Trim();
        s.UseLabelFolders = _labelFolders.Checked;
        s.MoveOnLabelChange = _moveOnLabel.Checked;
        s.StoreTorrentFiles = _storeTorrents.Checked;
        s.StoreTorrentFilesDirectory = _torrents.Text.Trim();
        s.MoveCompletedTorrentFiles = _moveTorrents.Checked;
        s.MoveCompletedTorrentFilesDirectory = _completedTorrents.Text.Trim();
        s.AutoLoadTorrents = _autoLoad.Checked;
        s.AutoLoadDirectory = _autoLoadFolder.Text.Trim();
        s.AutoLoadDelete = _autoLoadDelete.Checked;
    }
}
