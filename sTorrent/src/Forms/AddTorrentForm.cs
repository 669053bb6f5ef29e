/*
 * Runs a modal dialog that gathers the label, save folder, start flag and the set of skipped
 * files, and writes them into Options only when an OK close passes validation. The constructor
 * loads labels, the default folder and the file list, then sets _loaded so that change handlers
 * start working. Label, folder and checkbox changes go through UpdateFinalPath, which refreshes
 * the path preview, the clear button and the summary, and restarts a debounce timer. On each timer
 * tick a disk probe runs on the thread pool, measuring the bytes already on disk per file and the
 * free space. The result is cached in _probe for that folder and tagged by _probeVersion so that
 * stale results are dropped. _selected mirrors the check state of each row by file index, so the
 * summary and the space check never have to read the ListView.
 */
using System.ComponentModel;
using sTorrent.Core;
using sTorrent.Ui;
using MonoTorrent;

namespace sTorrent.Forms;

/// <summary>Dialog for adding a torrent: label, destination folder and file selection.</summary>
internal sealed partial class AddTorrentForm : Form
{
    /// <summary>
    /// Hides the inherited method so that painting scales through FormSetup for this form.
    /// </summary>
    private new int LogicalToDeviceUnits(int value) => FormSetup.LogicalToDeviceUnits(this, value);

    private readonly TorrentService _service;
    private readonly Torrent? _torrent;
    /// <summary>
    /// The default save folder; a typed path that PathEquals this value does not count as
    /// overridden.
    /// </summary>
    private string _basePath = "";
    /// <summary>
    /// One flag per torrent file, indexed by the row's Tag. The ItemChecked handler keeps it in
    /// sync.
    /// </summary>
    private bool[] _selected = [];
    /// <summary>
    /// Set during SetPath so that a programmatic text change does not recompute the preview.
    /// </summary>
    private bool _updatingPath;
    /// <summary>
    /// False until the full constructor finishes, so handlers fired during setup return early.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Last disk measurement; valid only while its Folder matches the current target.
    /// </summary>
    private DiskProbe? _probe;
    /// <summary>
    /// Bumped for each new probe; a background result is adopted only if the version is still
    /// current.
    /// </summary>
    private int _probeVersion;
    /// <summary>
    /// Set while SetChecked flips many rows, so ItemChecked does not restart the timer once per
    /// row.
    /// </summary>
    private bool _bulk;
    private System.Windows.Forms.Timer? _refresh;

    /// <summary>
    /// Filled only in OnFormClosing, after an OK close passes every check.
    /// </summary>
    public AddTorrentOptions Options { get; } = new();

    public AddTorrentForm()
    {
        InitializeComponent();
        FormSetup.Apply(this);
    }

    public AddTorrentForm(TorrentService service, Torrent? torrent, string name, string defaultLabel, bool start = true) : this()
    {
        _service = service;
        _torrent = torrent;
        // Owned by components, so it is disposed with the form; each ScheduleRefresh restarts the
        // 150 ms interval.
        _refresh = new System.Windows.Forms.Timer(components) { Interval = 150 };
        _refresh.Tick += OnRefreshTick;
        Text = Tr.T("Добавить торрент — ") + name;
        _start.Checked = start;
        _label.Items.AddRange([.. service.AllLabels()]);
        _label.Text = defaultLabel;
        if (torrent == null)
            _filesCaption.Text = Tr.T("Содержимое (станет известно после получения метаданных):");

        // Changed before _loaded is set, so OnAutoChanged does nothing here.
        _auto.Checked = service.Settings.UseLabelFolders;
        _basePath = service.ResolveSavePath("");
        SetPath(_basePath);
        FillFiles();
        NativeMethods.UseExplorerTheme(_files);
        // _loaded is set last, and then one UpdateFinalPath builds the first preview.
        _loaded = true;
        UpdateFinalPath();
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Reserves room on the right so typed text does not run under the clear button.
        NativeMethods.SetRightMargin(_path, _clearPath.Width);
        // Subscribed only once the form is shown, after the list is filled. Tags beyond _selected
        // are ignored.
        _files.ItemChecked += (_, ev) =>
        {
            if (ev.Item?.Tag is int index && index < _selected.Length)
                _selected[index] = ev.Item.Checked;
            if (!_bulk)
                ScheduleRefresh();
        };
        UpdateSummary();
        ScheduleRefresh();
    }

    /// <summary>Fills the file list; a torrent from a magnet without metadata
    /// has no files to show, so the list is disabled.</summary>
    private void FillFiles()
    {
        if (_torrent == null)
        {
            _files.Enabled = false;
            return;
        }
        // Every file starts selected, matching the rows added as checked; the Tag keeps the file
        // index for ItemChecked and SkippedFiles.
        _selected = Enumerable.Repeat(true, _torrent.Files.Count).ToArray();
        _files.BeginUpdate();
        for (int index = 0; index < _torrent.Files.Count; index++)
        {
            ITorrentFile file = _torrent.Files[index];
            ListViewItem item = new(file.Path) { Checked = true, Tag = index };
            item.SubItems.Add(Format.Size(file.Length));
            _files.Items.Add(item);
        }
        _files.EndUpdate();
    }

    private void OnLabelChanged(object? sender, EventArgs e)
        => UpdateFinalPath();

    private bool PathOverridden
        => !LabelPath.PathEquals(_path.Text.Trim(), _basePath);

    private void OnPathTextChanged(object? sender, EventArgs e)
    {
        // A programmatic SetPath, or a change before loading finishes, only refreshes the summary,
        // which itself returns while not loaded.
        if (!_updatingPath && _loaded)
            UpdateFinalPath();
        else
            UpdateSummary();
    }

    private void SetPath(string path)
    {
        _updatingPath = true;
        _path.Text = path;
        _updatingPath = false;
    }

    private void UpdateFinalPath()
    {
        if (!_loaded)
            return;
        // A typed folder has its placeholders resolved; otherwise the service derives the folder
        // from the label and the auto flag.
        string final = PathOverridden ? ManualFolder() : _service.ResolveFinalPath(_label.Text, _auto.Checked);
        if (_finalPath.Text != final)
            _finalPath.Text = final;
        _clearPath.Visible = PathOverridden;
        UpdateSummary();
        ScheduleRefresh();
    }

    /// <summary>The typed path resolved through <see cref="LabelPath.Resolve"/>;
    /// the label is applied only when label folders are on.</summary>
    private string ManualFolder()
    {
        string typed = _path.Text.Trim();
        // An empty result makes TargetFolder empty, so OnRefreshTick skips the probe.
        if (typed.Length == 0)
            return "";
        try
        {
            return LabelPath.Resolve(typed, _auto.Checked ? _label.Text : null);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or IOException)
        {
            // If resolution fails, the raw text is used; the checks in OnFormClosing report the
            // problem.
            return typed;
        }
    }

    private void OnAutoChanged(object? sender, EventArgs e)
    {
        if (_loaded)
            UpdateFinalPath();
    }

    /// <summary>Clear button: a small cross drawn inside the text field.</summary>
    private void OnClearPathPaint(object? sender, PaintEventArgs e)
    {
        Control control = (Button)sender!;
        // For a centre of (11, 10) and a leg of 4, the strokes run from (7,6) to (15,14) and from
        // (7,14) to (15,6). The pen is at least 1 pixel wide.
        int leg = LogicalToDeviceUnits(4);
        int cx = control.ClientSize.Width / 2;
        int cy = control.ClientSize.Height / 2;
        using Pen pen = new(control.Enabled ? SystemColors.GrayText : SystemColors.ControlLight, Math.Max(1, LogicalToDeviceUnits(1)));
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        e.Graphics.DrawLine(pen, cx - leg, cy - leg, cx + leg, cy + leg);
        e.Graphics.DrawLine(pen, cx - leg, cy + leg, cx + leg, cy - leg);
    }

    private void OnClearPathClick(object? sender, EventArgs e)
    {
        // Restores the default folder without triggering the handler, then updates the preview
        // explicitly.
        SetPath(_basePath);
        UpdateFinalPath();
    }

    private void OnSelectAllClicked(object? sender, LinkLabelLinkClickedEventArgs e)
        => SetAllChecked(true);

    private void OnSelectNoneClicked(object? sender, LinkLabelLinkClickedEventArgs e)
        => SetAllChecked(false);

    private void SetAllChecked(bool value)
        => SetChecked(_files.Items.Cast<ListViewItem>(), value);

    /// <summary>Bulk checkbox switch: the handler runs for each row,
    /// hence the flag and one total update.</summary>
    private void SetChecked(IEnumerable<ListViewItem> rows, bool value)
    {
        // ItemChecked still updates _selected for each row; the finally block clears the flag even
        // if a row throws.
        _bulk = true;
        try
        {
            _files.BeginUpdate();
            foreach (ListViewItem row in rows)
                row.Checked = value;
            _files.EndUpdate();
        }
        finally
        {
            _bulk = false;
        }
        UpdateSummary();
        ScheduleRefresh();
    }

    private void OnFilesKeyDown(object? sender, KeyEventArgs e)
    {
        // Several rows selected: Space sets all of them to one state,
        // taken from the focused row or the first selected one.
        if (e.KeyCode == Keys.Space && e.Control is false && e.Alt is false
            && _files.SelectedIndices.Count > 1)
        {
            // Example: three rows are selected and the focused one is checked, so all three become
            // unchecked.
            List<ListViewItem> selected = _files.Items.Cast<ListViewItem>().Where(r => r.Selected).ToList();
            ListViewItem target = _files.FocusedItem is { Selected: true } focused ? focused : selected[0];
            SetChecked(selected, !target.Checked);
            // SuppressKeyPress stops the ListView's own Space toggle from flipping the focused row
            // back.
            e.Handled = e.SuppressKeyPress = true;
        }
        else if (e.KeyCode == Keys.A && e.Control && !e.Shift && !e.Alt)
        {
            NativeMethods.SelectAllRows(_files);
            e.Handled = e.SuppressKeyPress = true;
        }
    }

    private void OnBrowseClick(object? sender, EventArgs e)
    {
        using FolderBrowserDialog dialog = new()
        {
            SelectedPath = _path.Text,
            Description = Tr.T("Папка для сохранения")
        };
        // Assigning Text fires OnPathTextChanged, which refreshes the preview.
        if (dialog.ShowDialog(this) == DialogResult.OK)
            _path.Text = dialog.SelectedPath;
    }

    /// <summary>Total size of the selected files and free space on the disk.</summary>
    private void UpdateSummary()
    {
        if (!_loaded)
            return;
        string summary = "";
        if (_torrent != null)
        {
            long bytes = 0;
            int count = 0;
            // Example: files of 10, 20 and 30 bytes with the first and third selected give a count
            // of 2 and 40 bytes.
            for (int index = 0; index < _selected.Length; index++)
                if (_selected[index])
                {
                    bytes += _torrent.Files[index].Length;
                    count++;
                }
            summary = Tr.F("Выбрано {0} из {1}: {2} из {3}",
                count, _torrent.Files.Count, Format.Size(bytes), Format.Size(_torrent.Size));
        }
        // A probe for a different folder is ignored, so free space is hidden until the next
        // refresh measures the new target.
        DiskProbe? probe = CurrentProbe(TargetFolder());
        (long Needed, long Free, string Drive)? shortage = probe is null ? null : ShortageFor(probe);
        if (probe?.Free is long free)
            summary += (summary.Length > 0 ? "   •   " : "") + Tr.F("свободно на диске: {0}", Format.Size(free));
        if (shortage is not null)
            summary += "   •   " + Tr.T("не хватает места");
        _summary.Text = summary;
        // The summary turns red while the selection does not fit.
        _summary.ForeColor = shortage is null ? SystemColors.ControlText : Color.Firebrick;
    }

    // ----- Disk space for the chosen folder -----

    /// <summary>Where the data will be saved: the typed folder or one derived from the label.</summary>
    private string TargetFolder()
        => PathOverridden ? ManualFolder() : _service.ResolveSavePath(_label.Text, _auto.Checked);

    /// <summary>The cached probe if it was measured for exactly this folder, else null.</summary>
    private DiskProbe? CurrentProbe(string folder)
        => _probe is { } probe && LabelPath.PathEquals(probe.Folder, folder) ? probe : null;

    /// <summary>The summary follows the selection immediately; the file walk that the free space
    /// needs caches the result and adopts it once the folder has settled.</summary>
    private void ScheduleRefresh()
    {
        // Stopping and then starting restarts the interval, so a burst of changes produces a
        // single tick.
        _refresh?.Stop();
        _refresh?.Start();
    }

    private void OnRefreshTick(object? sender, EventArgs e)
    {
        _refresh?.Stop();
        if (!_loaded)
            return;
        string folder = TargetFolder();
        // With no folder, or a probe already cached for it, only the text needs refreshing.
        if (folder.Length == 0 || CurrentProbe(folder) is not null)
        {
            UpdateSummary();
            return;
        }
        // The version and torrent are captured on the UI thread; the background task touches no
        // controls.
        int version = ++_probeVersion;
        Torrent? torrent = _torrent;
        Task.Run(() => Probe(torrent, folder)).ContinueWith(t =>
        {
            // Runs on the UI context. The result is dropped if a newer probe started, the form is
            // disposed, or the task faulted or was cancelled.
            if (version != _probeVersion || IsDisposed || t.Status != TaskStatus.RanToCompletion)
                return;
            _probe = t.Result;
            UpdateSummary();
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>Only the slow file walk goes to the pool — both controls are read beforehand.</summary>
    private static DiskProbe Probe(Torrent? torrent, string folder)
        => new(folder,
            torrent is null ? [] : DiskSpace.ExistingBytes(torrent, folder),
            DiskSpace.FreeBytes(folder));

    private (long Needed, long Free, string Drive)? ShortageFor(DiskProbe probe)
    {
        // No shortage is reported without metadata, without a known free space, or with a blank
        // path.
        if (_torrent is null || probe.Free is not { } free || string.IsNullOrWhiteSpace(_path.Text))
            return null;
        long needed = 0;
        // Only the missing bytes count. Example: a 100-byte file with 30 bytes present needs 70,
        // and a file larger on disk than its length needs 0.
        for (int index = 0; index < _selected.Length; index++)
            if (_selected[index])
                needed += Math.Max(0, _torrent.Files[index].Length - probe.Existing[index]);
        // Reports the root of the probed folder as the drive, or the folder itself if it has no
        // root.
        return needed > free
            ? (needed, free, Path.GetPathRoot(Path.GetFullPath(probe.Folder)) ?? probe.Folder)
            : null;
    }

    /// <summary>Not enough space on the target folder, or null if there is enough.
    /// Files already in place count as free space.</summary>
    private (long Needed, long Free, string Drive)? SpaceShortage()
    {
        if (_torrent is null || string.IsNullOrWhiteSpace(_path.Text))
            return null;
        string folder = TargetFolder();
        DiskProbe? cached = CurrentProbe(folder);
        // On closing, the probe runs synchronously when no matching cache exists. The version bump
        // discards any pending background result.
        if (cached is null)
        {
            ++_probeVersion;
            cached = Probe(_torrent, folder);
            _probe = cached;
        }
        return ShortageFor(cached);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        // Only OK closes are checked; Cancel closes without validation.
        if (DialogResult != DialogResult.OK)
            return;

        // The trimmed path must be fully qualified.
        if (string.IsNullOrWhiteSpace(_path.Text) || Path.IsPathFullyQualified(_path.Text.Trim()) is false)
        {
            Warn(Tr.T("Укажите полный путь к папке сохранения."));
            e.Cancel = true;
        }
        else if (LabelPath.FindFolderProblem(_path.Text.Trim()) is { } problem)
        {
            Warn(problem);
            e.Cancel = true;
            _path.Focus();
        }
        else if (_torrent != null && _files.Items.Cast<ListViewItem>().All(r => r.Checked is false))
        {
            Warn(Tr.T("Не выбрано ни одного файла."));
            e.Cancel = true;
        }
        else if (SpaceShortage() is { } shortage)
        {
            Warn(Tr.F("Недостаточно места на диске «{0}»: нужно {1}, свободно {2}.\nВыберите другую папку или освободите место.",
                shortage.Drive, Format.Size(shortage.Needed), Format.Size(shortage.Free)));
            e.Cancel = true;
            _path.Focus();
        }
        else
        {
            Options.Label = _label.Text;
            // A folder typed by the user is taken with its placeholders resolved;
            // the default folder means the automatically determined one.
            Options.SavePath = PathOverridden ? ManualFolder() : null;
            // Stays null when the folder was typed or the checkbox matches the setting; it carries
            // a value only when the user changed it.
            Options.UseLabelFolder = PathOverridden ? null : (_auto.Checked != _service.Settings.UseLabelFolders ? _auto.Checked : null);
            Options.Start = _start.Checked;
            // Skipped files are the Tags of the unchecked rows.
            Options.SkippedFiles = _files.Items.Cast<ListViewItem>()
                .Where(r => r.Checked is false)
                .Select(r => (int)r.Tag!)
                .ToHashSet();
        }
    }

    private void Warn(string message)
        => MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);

    /// <summary>Bytes already present per file and free space, measured for a folder.</summary>
    private sealed record DiskProbe(string Folder, long[] Existing, long? Free);
}
