/*
 * Shows an available update's version and release notes in a modal dialog and records which button
 * closed it. The update-taking constructor fills the title and notes, using a placeholder when the
 * notes are blank. Skip, restart-now and install-on-exit store their choice through Choose; Later
 * only returns Cancel as the CancelButton and leaves Choice at its default.
 */
using sTorrent.Core;
using sTorrent.Ui;

namespace sTorrent.Updates;

internal sealed class UpdateForm : Form
{
    private System.ComponentModel.IContainer? components = null;
    private TableLayoutPanel _layout;
    private TableLayoutPanel _buttons;
    private Label _title;
    private TextBox _notes;
    private Button _skip;
    private Button _restartNow;
    private Button _onExit;
    private Button _later;

    public UpdateChoice Choice { get; private set; }

    public UpdateForm()
    {
        InitializeComponent();
        FormSetup.Apply(this);
    }

    public UpdateForm(UpdateInfo update) : this()
    {
        _title.Text = Tr.F("Доступна новая версия sTorrent {0} (у вас {1}).", update.Version, AppVersion.Short);
        _notes.Text = string.IsNullOrWhiteSpace(update.Notes)
            ? Tr.T("Описание изменений не приложено.")
            : update.Notes.ReplaceLineEndings(Environment.NewLine);
    }

    private void Choose(UpdateChoice choice)
    {
        Choice = choice;
        // Skip and Later both yield Cancel, so callers read Choice to tell them apart.
        DialogResult = choice == UpdateChoice.Skip ? DialogResult.Cancel : DialogResult.OK;
    }

    private void OnRestartNowClick(object sender, EventArgs e) => Choose(UpdateChoice.RestartNow);

    private void OnInstallOnExitClick(object sender, EventArgs e) => Choose(UpdateChoice.OnExit);

    private void OnSkipClick(object sender, EventArgs e) => Choose(UpdateChoice.Skip);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    // ----- Generated code -----

    private void InitializeComponent()
    {
        _layout = new TableLayoutPanel();
        _title = new Label();
        _notes = new TextBox();
        _buttons = new TableLayoutPanel();
        _skip = new Button();
        _restartNow = new Button();
        _onExit = new Button();
        _later = new Button();
        _layout.SuspendLayout();
        _buttons.SuspendLayout();
        SuspendLayout();
        // 
        // _layout
        // 
        _layout.ColumnCount = 1;
        _layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        _layout.Controls.Add(_title, 0, 0);
        _layout.Controls.Add(_notes, 0, 1);
        _layout.Controls.Add(_buttons, 0, 2);
        _layout.Dock = DockStyle.Fill;
        _layout.Name = "_layout";
        _layout.Padding = new Padding(9);
        _layout.RowCount = 3;
        _layout.RowStyles.Add(new RowStyle());
        _layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        _layout.RowStyles.Add(new RowStyle());
        _layout.TabIndex = 0;
        // 
        // _title
        // 
        _title.AutoSize = true;
        _title.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        _title.Margin = new Padding(3, 3, 3, 8);
        _title.Name = "_title";
        _title.TabIndex = 0;
        _title.Text = "Доступна новая версия sTorrent …";
        // 
        // _notes
        // 
        _notes.Dock = DockStyle.Fill;
        _notes.Multiline = true;
        _notes.Name = "_notes";
        _notes.ReadOnly = true;
        _notes.ScrollBars = ScrollBars.Vertical;
        _notes.TabIndex = 1;
        // 
        // _buttons
        // 
        _buttons.AutoSize = true;
        _buttons.ColumnCount = 4;
        _buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        _buttons.ColumnStyles.Add(new ColumnStyle());
        _buttons.ColumnStyles.Add(new ColumnStyle());
        _buttons.ColumnStyles.Add(new ColumnStyle());
        _buttons.Controls.Add(_skip, 0, 0);
        _buttons.Controls.Add(_restartNow, 1, 0);
        _buttons.Controls.Add(_onExit, 2, 0);
        _buttons.Controls.Add(_later, 3, 0);
        _buttons.Dock = DockStyle.Fill;
        _buttons.Margin = new Padding(0, 8, 0, 0);
        _buttons.Name = "_buttons";
        _buttons.RowCount = 1;
        _buttons.RowStyles.Add(new RowStyle());
        _buttons.TabIndex = 2;
        // 
        // _skip
        // 
        _skip.Anchor = AnchorStyles.Left;
        _skip.AutoSize = true;
        _skip.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        _skip.MinimumSize = new Size(160, 27);
        _skip.Name = "_skip";
        _skip.TabIndex = 5;
        _skip.Text = "Пропустить эту версию";
        _skip.UseVisualStyleBackColor = true;
        _skip.Click += OnSkipClick;
        // 
        // _restartNow
        // 
        _restartNow.AutoSize = true;
        _restartNow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        _restartNow.MinimumSize = new Size(180, 27);
        _restartNow.Name = "_restartNow";
        _restartNow.TabIndex = 2;
        _restartNow.Text = "Обновить и перезапустить";
        _restartNow.UseVisualStyleBackColor = true;
        _restartNow.Click += OnRestartNowClick;
        // 
        // _onExit
        // 
        _onExit.AutoSize = true;
        _onExit.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        _onExit.MinimumSize = new Size(150, 27);
        _onExit.Name = "_onExit";
        _onExit.TabIndex = 3;
        _onExit.Text = "Установить при выходе";
        _onExit.UseVisualStyleBackColor = true;
        _onExit.Click += OnInstallOnExitClick;
        // 
        // _later
        // 
        _later.AutoSize = true;
        _later.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        _later.DialogResult = DialogResult.Cancel;
        _later.MinimumSize = new Size(76, 27);
        _later.Name = "_later";
        _later.TabIndex = 4;
        _later.Text = "Позже";
        _later.UseVisualStyleBackColor = true;
        // 
        // UpdateForm
        // 
        AcceptButton = _restartNow;
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        CancelButton = _later;
        ClientSize = new Size(620, 399);
        Controls.Add(_layout);
        Font = new Font("Segoe UI", 9F);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(636, 300);
        Name = "UpdateForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Обновление sTorrent";
        _layout.ResumeLayout(false);
        _layout.PerformLayout();
        _buttons.ResumeLayout(false);
        _buttons.PerformLayout();
        ResumeLayout(false);
    }
}
