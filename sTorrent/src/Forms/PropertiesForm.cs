/*
 * A modal WinForms dialog that edits one torrent's per-item settings: trackers, speed and peer
 * limits, seeding goal, DHT and peer exchange, and the hidden and no-upload flags. The item
 * constructor fills the controls from the torrent's record, falling back to application settings
 * where the record holds no value. When the dialog closes with OK, OnFormClosing validates the
 * tracker list and may ask before trackers are removed; either failure cancels the close. Only
 * after both checks pass are the values written back into the record and the cleaned list
 * published through Trackers for the caller to apply.
 */
using sTorrent.Core;
using sTorrent.Ui;

namespace sTorrent.Forms;

/// <summary>Свойства торрента: трекеры, лимиты пропускной способности и цель раздачи.</summary>
internal sealed class PropertiesForm : Form
{
    private readonly TorrentItem _item;
    private readonly AppSettings _settings;

    private System.ComponentModel.IContainer components;
    private GroupBox _trackersGroup;
    private TextBox _trackers;
    private GroupBox _bandwidthGroup;
    private Label _maxUpLabel;
    private NumericUpDown _maxUp;
    private Label _maxDownLabel;
    private NumericUpDown _maxDown;
    private Label _maxPeersLabel;
    private NumericUpDown _maxPeers;
    private GroupBox _goalGroup;
    private CheckBox _overrideGoal;
    private Label _ratioLabel;
    private NumericUpDown _ratio;
    private Label _minutesLabel;
    private NumericUpDown _minutes;
    private GroupBox _otherGroup;
    private CheckBox _dht;
    private CheckBox _pex;
    private CheckBox _hidden;
    private CheckBox _noUpload;
    private Label _privateHint;
    private Button _ok;
    private Button _cancel;

    /// <summary>Актуализированный список трекеров.</summary>
    public IReadOnlyList<string> Trackers { get; private set; } = [];

    public PropertiesForm()
    {
        InitializeComponent();
        FormSetup.Apply(this);
        _overrideGoal.CheckedChanged += (_, _) => UpdateGoalEnabled();
        UpdateGoalEnabled();
    }

    /// <summary>
    /// Chaining to the parameterless constructor wires CheckedChanged first, so setting
    /// _overrideGoal.Checked below also updates which goal controls are enabled.
    /// </summary>
    public PropertiesForm(TorrentItem item, AppSettings settings) : this()
    {
        _item = item;
        _settings = settings;
        Text = Tr.T("Свойства — ") + item.Name;

        var rec = item.Record;
        bool isPrivate = item.Manager.Torrent?.IsPrivate == true;

        _trackers.Text = string.Join(Environment.NewLine, TorrentService.CurrentTrackers(item));

        // NumericUpDown.Value throws outside Minimum..Maximum, so stored values are clamped; a
        // negative stored value shows as 0.
        _maxUp.Value = Math.Clamp(rec.MaxUploadKBps, 0, (int)_maxUp.Maximum);
        _maxDown.Value = Math.Clamp(rec.MaxDownloadKBps, 0, (int)_maxDown.Maximum);
        _maxPeers.Value = Math.Clamp(rec.MaxConnections, 0, (int)_maxPeers.Maximum);

        // A negative ratio or minutes means no per-torrent goal. Example: ratio -1, minutes 30
        // checks the box and shows settings.SeedRatioPercent for the ratio.
        _overrideGoal.Checked = rec.SeedRatioPercent >= 0 || rec.SeedMinutes >= 0;
        _ratio.Value = Math.Clamp(rec.SeedRatioPercent >= 0 ? rec.SeedRatioPercent : settings.SeedRatioPercent, 0, (int)_ratio.Maximum);
        _minutes.Value = Math.Clamp(rec.SeedMinutes >= 0 ? rec.SeedMinutes : settings.SeedMinutes, 0, (int)_minutes.Maximum);

        // A null AllowDht means DHT is on; only an explicit false turns it off, matching how it is
        // saved on close.
        _dht.Checked = rec.AllowDht ?? true;
        _dht.Enabled = settings.EnableDht && !isPrivate;
        _pex.Checked = rec.AllowPeerExchange ?? settings.EnablePeerExchange;
        _pex.Enabled = !isPrivate;
        _privateHint.Visible = isPrivate;

        _hidden.Checked = rec.Hidden;
        _noUpload.Checked = rec.NoUpload;
    }

    private void UpdateGoalEnabled()
    {
        foreach (Control c in new Control[] { _ratioLabel, _ratio, _minutesLabel, _minutes })
            c.Enabled = _overrideGoal.Checked;
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        // Any result other than OK closes the dialog without validating or saving.
        if (DialogResult != DialogResult.OK)
            return;

        // Lines are trimmed, blank ones dropped and duplicates removed, keeping the first
        // occurrence.
        var trackers = _trackers.Lines.Select(l => l.Trim()).Where(l => l.Length > 0).Distinct().ToList();
        // The first line that is not an absolute URI blocks closing and keeps the user's edits.
        var bad = trackers.FirstOrDefault(t => !Uri.TryCreate(t, UriKind.Absolute, out _));
        if (bad is not null)
        {
            MessageBox.Show(this, Tr.F("Некорректный адрес трекера:\n{0}", bad), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            e.Cancel = true;
            return;
        }

        // The confirmation lists at most five of the removed trackers.
        var removed = TorrentService.CurrentTrackers(_item).Except(trackers).ToList();
        if (removed.Count > 0 && _settings.ConfirmDeleteTracker
            && MessageBox.Show(this, Tr.F("Удалить трекеры ({0})?\n", removed.Count) + string.Join("\n", removed.Take(5)),
                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            e.Cancel = true;
            return;
        }

        var rec = _item.Record;
        Trackers = trackers;
        rec.MaxUploadKBps = (int)_maxUp.Value;
        rec.MaxDownloadKBps = (int)_maxDown.Value;
        rec.MaxConnections = (int)_maxPeers.Value;
        // Clearing the override writes -1 to both fields, returning the torrent to the global
        // goal.
        rec.SeedRatioPercent = _overrideGoal.Checked ? (int)_ratio.Value : -1;
        rec.SeedMinutes = _overrideGoal.Checked ? (int)_minutes.Value : -1;
        if (_overrideGoal.Checked)
            rec.SeedGoalReached = false; // новая цель — раздаём дальше
        rec.AllowDht = _dht.Checked ? null : false;
        // PEX is stored only when it differs from the global setting; for example, global on and
        // box checked gives null.
        rec.AllowPeerExchange = _pex.Checked != _settings.EnablePeerExchange ? _pex.Checked : null;
        rec.Hidden = _hidden.Checked;
        rec.NoUpload = _noUpload.Checked;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _trackersGroup = new GroupBox();
        _trackers = new TextBox();
        _bandwidthGroup = new GroupBox();
        _maxUpLabel = new Label();
        _maxUp = new NumericUpDown();
        _maxDownLabel = new Label();
        _maxDown = new NumericUpDown();
        _maxPeersLabel = new Label();
        _maxPeers = new NumericUpDown();
        _goalGroup = new GroupBox();
        _overrideGoal = new CheckBox();
        _ratioLabel = new Label();
        _ratio = new NumericUpDown();
        _minutesLabel = new Label();
        _minutes = new NumericUpDown();
        _otherGroup = new GroupBox();
        _dht = new CheckBox();
        _pex = new CheckBox();
        _hidden = new CheckBox();
        _noUpload = new CheckBox();
        _privateHint = new Label();
        _ok = new Button();
        _cancel = new Button();
        _trackersGroup.SuspendLayout();
        _bandwidthGroup.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_maxUp).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_maxDown).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_maxPeers).BeginInit();
        _goalGroup.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_ratio).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_minutes).BeginInit();
        _otherGroup.SuspendLayout();
        SuspendLayout();
        // _trackersGroup
        _trackersGroup.Controls.Add(_trackers);
        _trackersGroup.Location = new Point(12, 12);
        _trackersGroup.Name = "_trackersGroup";
        _trackersGroup.Size = new Size(486, 160);
        _trackersGroup.TabIndex = 0;
        _trackersGroup.TabStop = false;
        _trackersGroup.Text = "Трекеры (по одному в строке)";
        // _trackers
        _trackers.AcceptsReturn = true;
        _trackers.Location = new Point(10, 22);
        _trackers.Multiline = true;
        _trackers.Name = "_trackers";
        _trackers.ScrollBars = ScrollBars.Both;
        _trackers.Size = new Size(466, 128);
        _trackers.TabIndex = 0;
        _trackers.WordWrap = false;
        // _bandwidthGroup
        _bandwidthGroup.Controls.Add(_maxUpLabel);
        _bandwidthGroup.Controls.Add(_maxUp);
        _bandwidthGroup.Controls.Add(_maxDownLabel);
        _bandwidthGroup.Controls.Add(_maxDown);
        _bandwidthGroup.Controls.Add(_maxPeersLabel);
        _bandwidthGroup.Controls.Add(_maxPeers);
        _bandwidthGroup.Location = new Point(12, 180);
        _bandwidthGroup.Name = "_bandwidthGroup";
        _bandwidthGroup.Size = new Size(486, 114);
        _bandwidthGroup.TabIndex = 1;
        _bandwidthGroup.TabStop = false;
        _bandwidthGroup.Text = "Пропускная способность";
        // _maxUpLabel
        _maxUpLabel.AutoSize = true;
        _maxUpLabel.Location = new Point(10, 26);
        _maxUpLabel.Name = "_maxUpLabel";
        _maxUpLabel.Size = new Size(280, 15);
        _maxUpLabel.TabIndex = 0;
        _maxUpLabel.Text = "Макс. скорость отдачи, КБ/с (0 = по умолчанию):";
        // _maxUp
        _maxUp.Location = new Point(386, 23);
        _maxUp.Maximum = 10000000;
        _maxUp.Name = "_maxUp";
        _maxUp.Size = new Size(90, 23);
        _maxUp.TabIndex = 1;
        _maxUp.TextAlign = HorizontalAlignment.Right;
        // _maxDownLabel
        _maxDownLabel.AutoSize = true;
        _maxDownLabel.Location = new Point(10, 55);
        _maxDownLabel.Name = "_maxDownLabel";
        _maxDownLabel.Size = new Size(290, 15);
        _maxDownLabel.TabIndex = 2;
        _maxDownLabel.Text = "Макс. скорость загрузки, КБ/с (0 = по умолчанию):";
        // _maxDown
        _maxDown.Location = new Point(386, 52);
        _maxDown.Maximum = 10000000;
        _maxDown.Name = "_maxDown";
        _maxDown.Size = new Size(90, 23);
        _maxDown.TabIndex = 3;
        _maxDown.TextAlign = HorizontalAlignment.Right;
        // _maxPeersLabel
        _maxPeersLabel.AutoSize = true;
        _maxPeersLabel.Location = new Point(10, 84);
        _maxPeersLabel.Name = "_maxPeersLabel";
        _maxPeersLabel.Size = new Size(210, 15);
        _maxPeersLabel.TabIndex = 4;
        _maxPeersLabel.Text = "Максимум пиров (0 = по умолчанию):";
        // _maxPeers
        _maxPeers.Location = new Point(386, 81);
        _maxPeers.Maximum = 1000;
        _maxPeers.Name = "_maxPeers";
        _maxPeers.Size = new Size(90, 23);
        _maxPeers.TabIndex = 5;
        _maxPeers.TextAlign = HorizontalAlignment.Right;
        // _goalGroup
        _goalGroup.Controls.Add(_overrideGoal);
        _goalGroup.Controls.Add(_ratioLabel);
        _goalGroup.Controls.Add(_ratio);
        _goalGroup.Controls.Add(_minutesLabel);
        _goalGroup.Controls.Add(_minutes);
        _goalGroup.Location = new Point(12, 302);
        _goalGroup.Name = "_goalGroup";
        _goalGroup.Size = new Size(486, 108);
        _goalGroup.TabIndex = 2;
        _goalGroup.TabStop = false;
        _goalGroup.Text = "Цель раздачи";
        // _overrideGoal
        _overrideGoal.AutoSize = true;
        _overrideGoal.Location = new Point(10, 22);
        _overrideGoal.Name = "_overrideGoal";
        _overrideGoal.Size = new Size(281, 19);
        _overrideGoal.TabIndex = 0;
        _overrideGoal.Text = "Переопределить цель раздачи по умолчанию";
        _overrideGoal.UseVisualStyleBackColor = true;
        // _ratioLabel
        _ratioLabel.AutoSize = true;
        _ratioLabel.Location = new Point(28, 50);
        _ratioLabel.Name = "_ratioLabel";
        _ratioLabel.Size = new Size(170, 15);
        _ratioLabel.TabIndex = 1;
        _ratioLabel.Text = "Минимальное соотношение, %:";
        // _ratio
        _ratio.Location = new Point(386, 47);
        _ratio.Maximum = 100000;
        _ratio.Name = "_ratio";
        _ratio.Size = new Size(90, 23);
        _ratio.TabIndex = 2;
        _ratio.TextAlign = HorizontalAlignment.Right;
        // _minutesLabel
        _minutesLabel.AutoSize = true;
        _minutesLabel.Location = new Point(28, 79);
        _minutesLabel.Name = "_minutesLabel";
        _minutesLabel.Size = new Size(203, 15);
        _minutesLabel.TabIndex = 3;
        _minutesLabel.Text = "Минимальное время раздачи, мин:";
        // _minutes
        _minutes.Location = new Point(386, 76);
        _minutes.Maximum = 1000000;
        _minutes.Name = "_minutes";
        _minutes.Size = new Size(90, 23);
        _minutes.TabIndex = 4;
        _minutes.TextAlign = HorizontalAlignment.Right;
        // _otherGroup
        _otherGroup.Controls.Add(_dht);
        _otherGroup.Controls.Add(_pex);
        _otherGroup.Controls.Add(_hidden);
        _otherGroup.Controls.Add(_noUpload);
        _otherGroup.Controls.Add(_privateHint);
        _otherGroup.Location = new Point(12, 418);
        _otherGroup.Name = "_otherGroup";
        _otherGroup.Size = new Size(486, 92);
        _otherGroup.TabIndex = 3;
        _otherGroup.TabStop = false;
        _otherGroup.Text = "Прочее";
        // _dht
        _dht.AutoSize = true;
        _dht.Location = new Point(10, 22);
        _dht.Name = "_dht";
        _dht.Size = new Size(105, 19);
        _dht.TabIndex = 0;
        _dht.Text = "Включить DHT";
        _dht.UseVisualStyleBackColor = true;
        // _pex
        _pex.AutoSize = true;
        _pex.Location = new Point(250, 22);
        _pex.Name = "_pex";
        _pex.Size = new Size(106, 19);
        _pex.TabIndex = 1;
        _pex.Text = "Обмен пирами";
        _pex.UseVisualStyleBackColor = true;
        // _hidden
        _hidden.AutoSize = true;
        _hidden.Location = new Point(10, 46);
        _hidden.Name = "_hidden";
        _hidden.Size = new Size(122, 19);
        _hidden.TabIndex = 3;
        _hidden.Text = "Скрытая загрузка";
        _hidden.UseVisualStyleBackColor = true;
        // _noUpload
        _noUpload.AutoSize = true;
        _noUpload.Location = new Point(250, 46);
        _noUpload.Name = "_noUpload";
        _noUpload.Size = new Size(97, 19);
        _noUpload.TabIndex = 4;
        _noUpload.Text = "Не раздавать";
        _noUpload.UseVisualStyleBackColor = true;
        // _privateHint
        _privateHint.AutoSize = true;
        _privateHint.ForeColor = SystemColors.GrayText;
        _privateHint.Location = new Point(10, 68);
        _privateHint.Name = "_privateHint";
        _privateHint.Size = new Size(340, 15);
        _privateHint.TabIndex = 2;
        _privateHint.Text = "Закрытый торрент: DHT и обмен пирами запрещены трекером.";
        // _ok
        _ok.DialogResult = DialogResult.OK;
        _ok.Location = new Point(316, 520);
        _ok.Name = "_ok";
        _ok.Size = new Size(88, 27);
        _ok.TabIndex = 4;
        _ok.Text = "ОК";
        _ok.UseVisualStyleBackColor = true;
        // _cancel
        _cancel.DialogResult = DialogResult.Cancel;
        _cancel.Location = new Point(410, 520);
        _cancel.Name = "_cancel";
        _cancel.Size = new Size(88, 27);
        _cancel.TabIndex = 5;
        _cancel.Text = "Отмена";
        _cancel.UseVisualStyleBackColor = true;
        // PropertiesForm
        AcceptButton = _ok;
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        CancelButton = _cancel;
        ClientSize = new Size(510, 559);
        Controls.Add(_trackersGroup);
        Controls.Add(_bandwidthGroup);
        Controls.Add(_goalGroup);
        Controls.Add(_otherGroup);
        Controls.Add(_ok);
        Controls.Add(_cancel);
        Font = new Font("Segoe UI", 9F);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "PropertiesForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Свойства";
        _trackersGroup.ResumeLayout(false);
        _trackersGroup.PerformLayout();
        _bandwidthGroup.ResumeLayout(false);
        _bandwidthGroup.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)_maxUp).EndInit();
        ((System.ComponentModel.ISupportInitialize)_maxDown).EndInit();
        ((System.ComponentModel.ISupportInitialize)_maxPeers).EndInit();
        _goalGroup.ResumeLayout(false);
        _goalGroup.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)_ratio).EndInit();
        ((System.ComponentModel.ISupportInitialize)_minutes).EndInit();
        _otherGroup.ResumeLayout(false);
        _otherGroup.PerformLayout();
        ResumeLayout(false);
    }
}
