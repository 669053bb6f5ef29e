namespace sTorrent.Forms.Settings.Pages;

/// <summary>Страница "Кэш": размер кэша и заготовка под будущие настройки кэширования.</summary>
internal sealed partial class CachePage
{
    private System.ComponentModel.IContainer? components = null;

    private System.Windows.Forms.GroupBox _cacheGroup;
    private System.Windows.Forms.Label _cacheHint;
    private System.Windows.Forms.CheckBox _overrideSize;
    private System.Windows.Forms.ToolTip _toolTip;
    private System.Windows.Forms.NumericUpDown _size;
    private System.Windows.Forms.GroupBox _extraGroup;
    private System.Windows.Forms.CheckBox _cacheReads;
    private System.Windows.Forms.Label _cacheReadsHint;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SuspendLayout();

        // === Настройка кэша ===
        _cacheGroup = new System.Windows.Forms.GroupBox
        {
            Text = "Настройка кэша",
            Name = "_cacheGroup",
            Location = new System.Drawing.Point(0, 0),
            Size = new System.Drawing.Size(GroupWidth, 80),
            TabIndex = 0,
            TabStop = false
        };
        _cacheGroup.SuspendLayout();

        _cacheHint = new System.Windows.Forms.Label
        {
            Text = "Кэш хранит в памяти часто используемые данные, чтобы реже обращаться к диску.",
            Name = "_cacheHint",
            Location = new System.Drawing.Point(10, 22),
            Size = new System.Drawing.Size(420, 15),
            AutoSize = true,
            TabIndex = 0,
            ForeColor = System.Drawing.SystemColors.GrayText
        };

        _overrideSize = new System.Windows.Forms.CheckBox
        {
            Text = "Использовать указанный размер кэша (МБ):",
            Name = "_overrideSize",
            Location = new System.Drawing.Point(10, 48),
            Size = new System.Drawing.Size(273, 19),
            AutoSize = true,
            UseVisualStyleBackColor = true,
            TabIndex = 1
        };

        _toolTip = new System.Windows.Forms.ToolTip(components);
        _toolTip.SetToolTip(_overrideSize, "Если флажок снят, размер кэша выбирается автоматически.");

        _size = new System.Windows.Forms.NumericUpDown
        {
            Name = "_size",
            Location = new System.Drawing.Point(292, 46),
            Size = new System.Drawing.Size(70, 23),
            Minimum = 1,
            Maximum = 2047,
            Value = 1,
            TextAlign = System.Windows.Forms.HorizontalAlignment.Center,
            TabIndex = 2
        };
        ((System.ComponentModel.ISupportInitialize)_size).BeginInit();

        _cacheGroup.Controls.Add(_cacheHint);
        _cacheGroup.Controls.Add(_overrideSize);
        _cacheGroup.Controls.Add(_size);

        // === Дополнительные настройки кэша (заготовка на будущее) ===
        _extraGroup = new System.Windows.Forms.GroupBox
        {
            Text = "Дополнительные настройки кэша",
            Name = "_extraGroup",
            Location = new System.Drawing.Point(0, 88),
            Size = new System.Drawing.Size(GroupWidth, 92),
            TabIndex = 1,
            TabStop = false
        };
        _extraGroup.SuspendLayout();

        _cacheReads = new System.Windows.Forms.CheckBox
        {
            Text = "Кэшировать чтение с диска (запись кэшируется всегда)",
            Name = "_cacheReads",
            Location = new System.Drawing.Point(10, 22),
            Size = new System.Drawing.Size(334, 19),
            AutoSize = true,
            UseVisualStyleBackColor = true,
            Enabled = false,
            TabIndex = 0
        };

        _cacheReadsHint = new System.Windows.Forms.Label
        {
            Text = "Пока недоступно: в движке кэш чтения растёт без ограничения и замедляет проверку и раздачу. Чтение с диска и так кэширует Windows.",
            Name = "_cacheReadsHint",
            Location = new System.Drawing.Point(10, 46),
            Size = new System.Drawing.Size(478, 30),
            MaximumSize = new System.Drawing.Size(480, 0),
            AutoSize = true,
            TabIndex = 1,
            ForeColor = System.Drawing.SystemColors.GrayText
        };

        _extraGroup.Controls.Add(_cacheReads);
        _extraGroup.Controls.Add(_cacheReadsHint);

        // === Управление контролами формы ===
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        Controls.Add(_cacheGroup);
        Controls.Add(_extraGroup);
        Name = "CachePage";
        Size = new System.Drawing.Size(520, 420);

        _cacheGroup.ResumeLayout(false);
        _cacheGroup.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)_size).EndInit();
        _extraGroup.ResumeLayout(false);
        _extraGroup.PerformLayout();
        ResumeLayout(false);
    }

    #endregion
}
