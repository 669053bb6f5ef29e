namespace sTorrent.Forms;

partial class AddTorrentForm
{
    private Label _labelCaption = null!, _pathCaption = null!, _filesCaption = null!;
    private ComboBox _label = null!;
    private TextBox _path = null!;
    private Button _browse = null!, _clearPath = null!, _ok = null!, _cancel = null!;
    private ToolTip _toolTip = null!;
    private CheckBox _auto = null!, _start = null!;
    private Label _finalPath = null!, _summary = null!;
    private ListView _files = null!;
    private ColumnHeader _colFile = null!, _colSize = null!;
    private LinkLabel _selectAll = null!, _selectNone = null!;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            components = new System.ComponentModel.Container();
            _toolTip = new ToolTip(components);
            _layout = new TableLayoutPanel();
            _labelCaption = new Label();
            _label = new ComboBox();
            _pathCaption = new Label();
            _path = new TextBox();
            _clearPath = new Button();
            _browse = new Button();
            _auto = new CheckBox();
            _finalPath = new Label();
            _filesCaption = new Label();
            _files = new ListView();
            _colFile = new ColumnHeader();
            _colSize = new ColumnHeader();
            _links = new FlowLayoutPanel();
            _selectAll = new LinkLabel();
            _selectNone = new LinkLabel();
            _summary = new Label();
            _buttons = new FlowLayoutPanel();
            _start = new CheckBox();
            _ok = new Button();
            _cancel = new Button();
            _layout.SuspendLayout();
            _links.SuspendLayout();
            _buttons.SuspendLayout();
            SuspendLayout();
            //
            // _layout
            //
            _layout.ColumnCount = 3;
            _layout.ColumnStyles.Add(new ColumnStyle());
            _layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            _layout.ColumnStyles.Add(new ColumnStyle());
            _layout.Controls.Add(_labelCaption, 0, 0);
            _layout.Controls.Add(_label, 1, 0);
            _layout.Controls.Add(_pathCaption, 0, 1);
            _layout.Controls.Add(_path, 1, 1);
            _layout.Controls.Add(_browse, 2, 1);
            _layout.Controls.Add(_auto, 1, 2);
            _layout.Controls.Add(_finalPath, 1, 3);
            _layout.Controls.Add(_filesCaption, 0, 4);
            _layout.Controls.Add(_files, 0, 5);
            _layout.Controls.Add(_links, 0, 6);
            _layout.Controls.Add(_buttons, 0, 7);
            _layout.Dock = DockStyle.Fill;
            _layout.Name = "_layout";
            _layout.Padding = new Padding(9);
            _layout.RowCount = 8;
            _layout.RowStyles.Add(new RowStyle());
            _layout.RowStyles.Add(new RowStyle());
            _layout.RowStyles.Add(new RowStyle());
            _layout.RowStyles.Add(new RowStyle());
            _layout.RowStyles.Add(new RowStyle());
            _layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            _layout.RowStyles.Add(new RowStyle());
            _layout.RowStyles.Add(new RowStyle());
            _layout.TabIndex = 0;
            //
            // _labelCaption
            //
            _labelCaption.Anchor = AnchorStyles.Left;
            _labelCaption.AutoSize = true;
            _labelCaption.Name = "_labelCaption";
            _labelCaption.TabIndex = 0;
            _labelCaption.Text = "Метка:";
            //
            // _label
            //
            _label.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            _label.Name = "_label";
            _label.TabIndex = 1;
            _layout.SetColumnSpan(_label, 2);
            _label.SelectedIndexChanged += OnLabelChanged;
            _label.TextUpdate += OnLabelChanged;
            _label.TextChanged += OnLabelChanged;
            _label.Leave += OnLabelChanged;
            //
            // _pathCaption
            //
            _pathCaption.Anchor = AnchorStyles.Left;
            _pathCaption.AutoSize = true;
            _pathCaption.Name = "_pathCaption";
            _pathCaption.TabIndex = 2;
            _pathCaption.Text = "Сохранить в:";
            //
            // _path
            //
            _path.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            _path.Controls.Add(_clearPath);
            _path.Name = "_path";
            _path.TabIndex = 3;
            _path.TextChanged += OnPathTextChanged;
            // Clear button inside the text field; the cross is drawn in OnClearPathPaint
            _clearPath.Cursor = Cursors.Default;
            _clearPath.Dock = DockStyle.Right;
            _clearPath.FlatAppearance.BorderSize = 0;
            _clearPath.BackColor = SystemColors.Window;
            _clearPath.FlatStyle = FlatStyle.Flat;
            _clearPath.Padding = new Padding(0);
            _clearPath.ForeColor = SystemColors.ControlDarkDark;
            _clearPath.Name = "_clearPath";
            _clearPath.Size = new Size(22, 21);
            _clearPath.TabStop = false;
            _clearPath.Visible = false;
            _toolTip.SetToolTip(_clearPath, "Вернуть папку по умолчанию");
            _clearPath.Click += OnClearPathClick;
            _clearPath.Paint += OnClearPathPaint;
            //
            // _browse
            //
            _browse.Anchor = AnchorStyles.None;
            _browse.AutoSize = true;
            _browse.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _browse.MinimumSize = new Size(32, 25);
            _browse.Name = "_browse";
            _browse.TabIndex = 4;
            _browse.Text = "…";
            _browse.UseVisualStyleBackColor = true;
            _browse.Click += OnBrowseClick;
            //
            // _auto
            //
            _auto.Anchor = AnchorStyles.Left;
            _auto.AutoSize = true;
            _auto.Name = "_auto";
            _auto.TabIndex = 5;
            _auto.Text = "Папка по метке";
            _auto.UseVisualStyleBackColor = true;
            _layout.SetColumnSpan(_auto, 2);
            _auto.CheckedChanged += OnAutoChanged;
            //
            // _finalPath
            //
            _finalPath.AutoEllipsis = true;
            _finalPath.Dock = DockStyle.Fill;
            _finalPath.ForeColor = SystemColors.GrayText;
            _finalPath.MinimumSize = new Size(0, 17);
            _finalPath.Name = "_finalPath";
            _finalPath.TabIndex = 14;
            _finalPath.TextAlign = ContentAlignment.MiddleLeft;
            _finalPath.UseMnemonic = false;
            _layout.SetColumnSpan(_finalPath, 2);
            //
            // _filesCaption
            //
            _filesCaption.Anchor = AnchorStyles.Left;
            _filesCaption.AutoSize = true;
            _filesCaption.Margin = new Padding(3, 9, 3, 3);
            _filesCaption.Name = "_filesCaption";
            _filesCaption.TabIndex = 6;
            _filesCaption.Text = "Содержимое торрента:";
            _layout.SetColumnSpan(_filesCaption, 3);
            //
            // _files
            //
            _files.CheckBoxes = true;
            _files.Columns.AddRange(new ColumnHeader[] { _colFile, _colSize });
            _files.Dock = DockStyle.Fill;
            _files.FullRowSelect = true;
            _files.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _files.MinimumSize = new Size(0, 120);
            _files.Name = "_files";
            _files.TabIndex = 7;
            _files.UseCompatibleStateImageBehavior = false;
            _files.View = View.Details;
            _files.MultiSelect = true;
            _files.KeyDown += OnFilesKeyDown;
            _layout.SetColumnSpan(_files, 3);
            // 
            // _colFile
            // 
            _colFile.Text = "Файл";
            _colFile.Width = 540;
            // 
            // _colSize
            // 
            _colSize.Text = "Размер";
            _colSize.TextAlign = HorizontalAlignment.Right;
            _colSize.Width = 110;
            //
            // _links
            //
            _links.AutoSize = true;
            _links.Controls.Add(_selectAll);
            _links.Controls.Add(_selectNone);
            _links.Controls.Add(_summary);
            _links.Dock = DockStyle.Fill;
            _links.Name = "_links";
            _links.TabIndex = 8;
            _links.WrapContents = false;
            _layout.SetColumnSpan(_links, 3);
            //
            // _selectAll
            //
            _selectAll.AutoSize = true;
            _selectAll.Margin = new Padding(3, 3, 12, 3);
            _selectAll.Name = "_selectAll";
            _selectAll.TabIndex = 0;
            _selectAll.TabStop = true;
            _selectAll.Text = "Выбрать все";
            _selectAll.LinkClicked += OnSelectAllClicked;
            //
            // _selectNone
            //
            _selectNone.AutoSize = true;
            _selectNone.Margin = new Padding(3, 3, 24, 3);
            _selectNone.Name = "_selectNone";
            _selectNone.TabIndex = 1;
            _selectNone.TabStop = true;
            _selectNone.Text = "Снять все";
            _selectNone.LinkClicked += OnSelectNoneClicked;
            //
            // _summary
            //
            _summary.AutoSize = true;
            _summary.Name = "_summary";
            _summary.TabIndex = 2;
            //
            // _buttons — right-aligned; the start checkbox sits with them
            //
            _buttons.AutoSize = true;
            _buttons.Controls.Add(_cancel);
            _buttons.Controls.Add(_ok);
            _buttons.Controls.Add(_start);
            _buttons.Dock = DockStyle.Fill;
            _buttons.FlowDirection = FlowDirection.RightToLeft;
            _buttons.Name = "_buttons";
            _buttons.TabIndex = 9;
            _layout.SetColumnSpan(_buttons, 3);
            //
            // _start
            //
            _start.AutoSize = true;
            _start.Checked = true;
            _start.CheckState = CheckState.Checked;
            _start.Margin = new Padding(3, 8, 12, 3);
            _start.Name = "_start";
            _start.TabIndex = 2;
            _start.Text = "Начать загрузку";
            _start.UseVisualStyleBackColor = true;
            //
            // _ok
            //
            _ok.AutoSize = true;
            _ok.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _ok.DialogResult = DialogResult.OK;
            _ok.MinimumSize = new Size(88, 27);
            _ok.Name = "_ok";
            _ok.TabIndex = 1;
            _ok.Text = "ОК";
            _ok.UseVisualStyleBackColor = true;
            //
            // _cancel
            //
            _cancel.AutoSize = true;
            _cancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _cancel.DialogResult = DialogResult.Cancel;
            _cancel.MinimumSize = new Size(88, 27);
            _cancel.Name = "_cancel";
            _cancel.TabIndex = 0;
            _cancel.Text = "Отмена";
            _cancel.UseVisualStyleBackColor = true;
            //
            // AddTorrentForm
            //
            AcceptButton = _ok;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = _cancel;
            ClientSize = new Size(704, 521);
            Controls.Add(_layout);
            Font = new Font("Segoe UI", 9F);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(560, 460);
            Name = "AddTorrentForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Добавить торрент";
            _layout.ResumeLayout(false);
            _layout.PerformLayout();
            _links.ResumeLayout(false);
            _links.PerformLayout();
            _buttons.ResumeLayout(false);
            _buttons.PerformLayout();
            ResumeLayout(false);
    }

    #endregion

    private TableLayoutPanel _layout = null!;
    private FlowLayoutPanel _links = null!, _buttons = null!;
}
