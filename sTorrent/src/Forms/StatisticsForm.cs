/*
 * Shows transfer, session and connection counters from a TorrentService and refreshes them once a
 * second. Each label's designer text is a composite format string captured at construction, and
 * RefreshValuesAsync fills those templates with current values through Set. Loading does a first
 * refresh and then starts the timer, whose ticks repeat it. A flag keeps refreshes from
 * overlapping while the connection snapshot is awaited.
 */
using sTorrent.Core;
using sTorrent.Ui;

namespace sTorrent.Forms;

internal sealed class StatisticsForm : Form
{
    private new int LogicalToDeviceUnits(int value) => FormSetup.LogicalToDeviceUnits(this, value);

    private readonly TorrentService _service;
    /// <summary>
    /// Original label texts with {0}/{1} placeholders, kept because Set overwrites Text with the
    /// formatted result.
    /// </summary>
    private readonly Dictionary<Label, string> _templates = new();

    /// <summary>
    /// Builds the controls without a service. _service stays null, so OnLoad skips refreshing and
    /// never starts the timer.
    /// </summary>
    public StatisticsForm()
    {
        InitializeComponent();
        FormSetup.Apply(this);
        // Templates are captured after FormSetup.Apply runs, and only from labels placed directly
        // on the form.
        foreach (var label in Controls.OfType<Label>())
            _templates[label] = label.Text;
    }

    public StatisticsForm(TorrentService service) : this()
    {
        _service = service;
        _icon.Image = new Icon(SystemIcons.Information, LogicalToDeviceUnits(32), LogicalToDeviceUnits(32)).ToBitmap();
    }

    protected override async void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (_service is null) return;
        await RefreshValuesAsync();
        // The timer starts only after the first refresh has completed.
        _timer.Start();
    }

    /// <summary>
    /// Exceptions are caught inside RefreshValuesAsync, so none escape this async void handler.
    /// </summary>
    private async void OnTimerTick(object sender, EventArgs e) => await RefreshValuesAsync();

    private void Set(Label label, params object[] values)
    {
        var text = string.Format(_templates[label], values);
        // Assigns only when the text changes, so an unchanged value causes no text update on a
        // tick.
        if (label.Text != text) label.Text = text;
    }

    private bool _refreshing;

    private async Task RefreshValuesAsync()
    {
        // Ticks arrive every 1000 ms while an earlier refresh may still be awaiting the snapshot.
        // Such ticks are dropped rather than run in parallel.
        if (_refreshing || IsDisposed) return;
        _refreshing = true;
        try
        {
            var stats = _service.Statistics;
            var today = DateTime.Now;
            var (todayDownloaded, todayUploaded) = _service.History.Total(today, 1);
            // Clamped so that a setting of 0 or less still covers one day, today.
            var periodDays = Math.Max(1, _service.Settings.TransferCapPeriodDays);
            var (periodDownloaded, periodUploaded) = _service.History.Total(today, periodDays);
            var uptime = TimeSpan.FromSeconds(stats.RunSeconds);

            Set(_sessionUploaded, Format.Size(stats.SessionUploaded));
            Set(_sessionDownloaded, Format.Size(stats.SessionDownloaded));
            Set(_todayUploaded, Format.Size(todayUploaded));
            Set(_todayDownloaded, Format.Size(todayDownloaded));
            Set(_periodTotal, periodDays, Format.Size(periodDownloaded + periodUploaded));
            Set(_totalUploaded, Format.Size(stats.TotalUploaded));
            Set(_totalDownloaded, Format.Size(stats.TotalDownloaded));
            Set(_ratio, Format.Ratio(stats.Ratio));
            // Hours are not wrapped at 24: 90061 seconds show as 25:01:01.
            Set(_runTime, $"{(long)uptime.TotalHours}:{uptime.Minutes:00}:{uptime.Seconds:00}");
            Set(_torrentsAdded, stats.TorrentsAdded);
            Set(_launches, stats.Launches);
            Set(_sessionStart, stats.SessionStart.ToString("dd.MM.yyyy HH:mm:ss"));
            Set(_incoming, stats.IncomingConnections);
            Set(_outgoing, stats.OutgoingConnections);
            Set(_handshakes, stats.Handshakes);

            var snapshot = await _service.GetConnectionSnapshotAsync();
            // The form may close while the snapshot is awaited, and this check keeps labels from
            // being written after disposal.
            if (IsDisposed) return;
            Set(_connections, snapshot.Open);
            Set(_utp, snapshot.Utp);
            Set(_tcp, snapshot.Tcp);
            Set(_halfOpen, snapshot.HalfOpen, snapshot.WaitingPeers);
        }
        catch (Exception ex)
        {
            // A failed refresh is only logged, and the next tick tries again.
            Log.Warning(Tr.T("Не удалось обновить статистику: ") + ex.Message);
        }
        finally
        {
            _refreshing = false;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // components owns the timer, so disposing it stops the ticks.
        if (disposing && components is not null) components.Dispose();
        base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components;
    private PictureBox _icon;
    private Label _sessionUploaded;
    private Label _sessionDownloaded;
    private Label _todayUploaded;
    private Label _todayDownloaded;
    private Label _periodTotal;
    private Label _totalUploaded;
    private Label _totalDownloaded;
    private Label _ratio;
    private Label _runTime;
    private Label _torrentsAdded;
    private Label _launches;
    private Label _sessionStart;
    private Label _incoming;
    private Label _outgoing;
    private Label _handshakes;
    private Label _connections;
    private Label _utp;
    private Label _tcp;
    private Label _halfOpen;
    private Panel _footer;
    private Button _ok;
    private System.Windows.Forms.Timer _timer;

    /// <summary>
    /// The label texts set here become the templates captured by the constructor. Each template's
    /// placeholder count must match the values passed to Set for that label; for example, _halfOpen
    /// takes two.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        _icon = new PictureBox();
        _sessionUploaded = new Label();
        _sessionDownloaded = new Label();
        _todayUploaded = new Label();
        _todayDownloaded = new Label();
        _periodTotal = new Label();
        _totalUploaded = new Label();
        _totalDownloaded = new Label();
        _ratio = new Label();
        _runTime = new Label();
        _torrentsAdded = new Label();
        _launches = new Label();
        _sessionStart = new Label();
        _incoming = new Label();
        _outgoing = new Label();
        _handshakes = new Label();
        _connections = new Label();
        _utp = new Label();
        _tcp = new Label();
        _halfOpen = new Label();
        _footer = new Panel();
        _ok = new Button();
        _timer = new System.Windows.Forms.Timer(components);
        ((System.ComponentModel.ISupportInitialize)_icon).BeginInit();
        _footer.SuspendLayout();
        SuspendLayout();
        // _icon
        _icon.Location = new Point(18, 18);
        _icon.Name = "_icon";
        _icon.Size = new Size(32, 32);
        _icon.SizeMode = PictureBoxSizeMode.Zoom;
        _icon.TabIndex = 0;
        _icon.TabStop = false;
        // _sessionUploaded
        _sessionUploaded.AutoSize = true;
        _sessionUploaded.Font = new Font("Segoe UI", 12f);
        _sessionUploaded.ForeColor = Color.FromArgb(0, 51, 153);
        _sessionUploaded.Location = new Point(62, 20);
        _sessionUploaded.Name = "_sessionUploaded";
        _sessionUploaded.Size = new Size(160, 21);
        _sessionUploaded.TabIndex = 1;
        _sessionUploaded.Text = "Отдано в сеансе: {0}";
        // _sessionDownloaded
        _sessionDownloaded.AutoSize = true;
        _sessionDownloaded.Location = new Point(62, 58);
        _sessionDownloaded.Name = "_sessionDownloaded";
        _sessionDownloaded.Size = new Size(140, 15);
        _sessionDownloaded.TabIndex = 2;
        _sessionDownloaded.Text = "Загружено в сеансе: {0}";
        // _todayUploaded
        _todayUploaded.AutoSize = true;
        _todayUploaded.Location = new Point(62, 78);
        _todayUploaded.Name = "_todayUploaded";
        _todayUploaded.Size = new Size(120, 15);
        _todayUploaded.TabIndex = 3;
        _todayUploaded.Text = "Отдано сегодня: {0}";
        // _todayDownloaded
        _todayDownloaded.AutoSize = true;
        _todayDownloaded.Location = new Point(62, 98);
        _todayDownloaded.Name = "_todayDownloaded";
        _todayDownloaded.Size = new Size(140, 15);
        _todayDownloaded.TabIndex = 4;
        _todayDownloaded.Text = "Загружено сегодня: {0}";
        // _periodTotal
        _periodTotal.AutoSize = true;
        _periodTotal.Location = new Point(62, 118);
        _periodTotal.Name = "_periodTotal";
        _periodTotal.Size = new Size(220, 15);
        _periodTotal.TabIndex = 5;
        _periodTotal.Text = "Передано за последние дни ({0}): {1}";
        // _totalUploaded
        _totalUploaded.AutoSize = true;
        _totalUploaded.Location = new Point(62, 138);
        _totalUploaded.Name = "_totalUploaded";
        _totalUploaded.Size = new Size(110, 15);
        _totalUploaded.TabIndex = 6;
        _totalUploaded.Text = "Всего отдано: {0}";
        // _totalDownloaded
        _totalDownloaded.AutoSize = true;
        _totalDownloaded.Location = new Point(62, 158);
        _totalDownloaded.Name = "_totalDownloaded";
        _totalDownloaded.Size = new Size(130, 15);
        _totalDownloaded.TabIndex = 7;
        _totalDownloaded.Text = "Всего загружено: {0}";
        // _ratio
        _ratio.AutoSize = true;
        _ratio.Location = new Point(62, 178);
        _ratio.Name = "_ratio";
        _ratio.Size = new Size(120, 15);
        _ratio.TabIndex = 8;
        _ratio.Text = "Общий рейтинг: {0}";
        // _runTime
        _runTime.AutoSize = true;
        _runTime.Location = new Point(62, 198);
        _runTime.Name = "_runTime";
        _runTime.Size = new Size(150, 15);
        _runTime.TabIndex = 9;
        _runTime.Text = "Общее время работы: {0}";
        // _torrentsAdded
        _torrentsAdded.AutoSize = true;
        _torrentsAdded.Location = new Point(62, 218);
        _torrentsAdded.Name = "_torrentsAdded";
        _torrentsAdded.Size = new Size(150, 15);
        _torrentsAdded.TabIndex = 10;
        _torrentsAdded.Text = "Добавлено торрентов: {0}";
        // _launches
        _launches.AutoSize = true;
        _launches.Location = new Point(62, 238);
        _launches.Name = "_launches";
        _launches.Size = new Size(150, 15);
        _launches.TabIndex = 11;
        _launches.Text = "Запусков программы: {0}";
        // _sessionStart
        _sessionStart.AutoSize = true;
        _sessionStart.Location = new Point(62, 270);
        _sessionStart.Name = "_sessionStart";
        _sessionStart.Size = new Size(130, 15);
        _sessionStart.TabIndex = 12;
        _sessionStart.Text = "Последний запуск: {0}";
        // _incoming
        _incoming.AutoSize = true;
        _incoming.Location = new Point(62, 290);
        _incoming.Name = "_incoming";
        _incoming.Size = new Size(200, 15);
        _incoming.TabIndex = 13;
        _incoming.Text = "Входящих соединений в сеансе: {0}";
        // _outgoing
        _outgoing.AutoSize = true;
        _outgoing.Location = new Point(62, 310);
        _outgoing.Name = "_outgoing";
        _outgoing.Size = new Size(210, 15);
        _outgoing.TabIndex = 14;
        _outgoing.Text = "Исходящих соединений в сеансе: {0}";
        // _handshakes
        _handshakes.AutoSize = true;
        _handshakes.Location = new Point(62, 330);
        _handshakes.Name = "_handshakes";
        _handshakes.Size = new Size(100, 15);
        _handshakes.TabIndex = 15;
        _handshakes.Text = "Рукопожатий: {0}";
        // _connections
        _connections.AutoSize = true;
        _connections.Location = new Point(62, 350);
        _connections.Name = "_connections";
        _connections.Size = new Size(100, 15);
        _connections.TabIndex = 16;
        _connections.Text = "Соединений: {0}";
        // _utp
        _utp.AutoSize = true;
        _utp.Location = new Point(62, 370);
        _utp.Name = "_utp";
        _utp.Size = new Size(110, 15);
        _utp.TabIndex = 17;
        _utp.Text = "uTP-соединений: {0}";
        // _tcp
        _tcp.AutoSize = true;
        _tcp.Location = new Point(62, 390);
        _tcp.Name = "_tcp";
        _tcp.Size = new Size(110, 15);
        _tcp.TabIndex = 18;
        _tcp.Text = "TCP-соединений: {0}";
        // _halfOpen
        _halfOpen.AutoSize = true;
        _halfOpen.Location = new Point(62, 410);
        _halfOpen.Name = "_halfOpen";
        _halfOpen.Size = new Size(260, 15);
        _halfOpen.TabIndex = 19;
        _halfOpen.Text = "Полуоткрытых: {0} (ожидают подключения: {1})";
        // _footer
        _footer.BackColor = SystemColors.Control;
        _footer.Controls.Add(_ok);
        _footer.Dock = DockStyle.Bottom;
        _footer.Location = new Point(0, 442);
        _footer.Name = "_footer";
        _footer.Size = new Size(440, 50);
        _footer.TabIndex = 20;
        // _ok
        _ok.DialogResult = DialogResult.OK;
        _ok.Location = new Point(338, 12);
        _ok.Name = "_ok";
        _ok.Size = new Size(88, 27);
        _ok.TabIndex = 0;
        _ok.Text = "ОК";
        _ok.UseVisualStyleBackColor = true;
        // _timer
        _timer.Interval = 1000;
        _timer.Tick += OnTimerTick;
        // StatisticsForm
        AcceptButton = _ok;
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = SystemColors.Window;
        CancelButton = _ok;
        ClientSize = new Size(440, 492);
        Controls.Add(_icon);
        Controls.Add(_sessionUploaded);
        Controls.Add(_sessionDownloaded);
        Controls.Add(_todayUploaded);
        Controls.Add(_todayDownloaded);
        Controls.Add(_periodTotal);
        Controls.Add(_totalUploaded);
        Controls.Add(_totalDownloaded);
        Controls.Add(_ratio);
        Controls.Add(_runTime);
        Controls.Add(_torrentsAdded);
        Controls.Add(_launches);
        Controls.Add(_sessionStart);
        Controls.Add(_incoming);
        Controls.Add(_outgoing);
        Controls.Add(_handshakes);
        Controls.Add(_connections);
        Controls.Add(_utp);
        Controls.Add(_tcp);
        Controls.Add(_halfOpen);
        Controls.Add(_footer);
        Font = new Font("Segoe UI", 9f);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "StatisticsForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Статистика";
        ((System.ComponentModel.ISupportInitialize)_icon).EndInit();
        _footer.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
