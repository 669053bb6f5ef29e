namespace sTorrent.Forms.Settings.Pages;

/// <summary>Страница "Соединение": слушающий порт с автогенерацией, проброс через UPnP/NAT-PMP.</summary>
internal sealed partial class ConnectionPage
{
    private System.ComponentModel.IContainer? components = null;

    private System.Windows.Forms.GroupBox _portGroup;
    private System.Windows.Forms.Label _portLabel;
    private System.Windows.Forms.NumericUpDown _port;
    private System.Windows.Forms.Button _generatePort;
    private System.Windows.Forms.CheckBox _portForwarding;
    private System.Windows.Forms.CheckBox _randomPort;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// _port accepts 1024..65535, and the 20000..60000 range passed by OnGeneratePortClick lies
    /// inside it.
    /// </summary>
    private void InitializeComponent()
    {
        _portGroup = new System.Windows.Forms.GroupBox();
        _portLabel = new System.Windows.Forms.Label();
        _port = new System.Windows.Forms.NumericUpDown();
        _generatePort = new System.Windows.Forms.Button();
        _portForwarding = new System.Windows.Forms.CheckBox();
        _randomPort = new System.Windows.Forms.CheckBox();
        _portGroup.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)_port).BeginInit();
        SuspendLayout();
        // 
        // _portGroup
        // 
        _portGroup.Controls.Add(_portLabel);
        _portGroup.Controls.Add(_port);
        _portGroup.Controls.Add(_generatePort);
        _portGroup.Controls.Add(_portForwarding);
        _portGroup.Controls.Add(_randomPort);
        _portGroup.Location = new System.Drawing.Point(0, 0);
        _portGroup.Name = "_portGroup";
        _portGroup.Size = new System.Drawing.Size(GroupWidth, 84);
        _portGroup.TabIndex = 0;
        _portGroup.TabStop = false;
        _portGroup.Text = "Настройки порта";
        // 
        // _portLabel
        // 
        _portLabel.AutoSize = true;
        _portLabel.Location = new System.Drawing.Point(10, 26);
        _portLabel.Name = "_portLabel";
        _portLabel.Size = new System.Drawing.Size(165, 15);
        _portLabel.TabIndex = 0;
        _portLabel.Text = "Порт входящих соединений:";
        // 
        // _port
        // 
        _port.Location = new System.Drawing.Point(300, 23);
        _port.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
        _port.Minimum = new decimal(new int[] { 1024, 0, 0, 0 });
        _port.Name = "_port";
        _port.Size = new System.Drawing.Size(80, 23);
        _port.TabIndex = 1;
        _port.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        _port.Value = new decimal(new int[] { 1024, 0, 0, 0 });
        // 
        // _generatePort
        // 
        _generatePort.Location = new System.Drawing.Point(386, 22);
        _generatePort.Name = "_generatePort";
        _generatePort.Size = new System.Drawing.Size(102, 25);
        _generatePort.TabIndex = 2;
        _generatePort.Text = "Генерировать";
        _generatePort.UseVisualStyleBackColor = true;
        _generatePort.Click += OnGeneratePortClick;
        // 
        // _portForwarding
        // 
        _portForwarding.AutoSize = true;
        _portForwarding.Location = new System.Drawing.Point(10, 55);
        _portForwarding.Name = "_portForwarding";
        _portForwarding.Size = new System.Drawing.Size(206, 19);
        _portForwarding.TabIndex = 3;
        _portForwarding.Text = "Переадресация UPnP / NAT-PMP";
        _portForwarding.UseVisualStyleBackColor = true;
        // 
        // _randomPort
        // 
        _randomPort.AutoSize = true;
        _randomPort.Location = new System.Drawing.Point(255, 55);
        _randomPort.Name = "_randomPort";
        _randomPort.Size = new System.Drawing.Size(188, 19);
        _randomPort.TabIndex = 4;
        _randomPort.Text = "Случайный порт при запуске";
        _randomPort.UseVisualStyleBackColor = true;
        // 
        // ConnectionPage
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        Controls.Add(_portGroup);
        Name = "ConnectionPage";
        Size = new System.Drawing.Size(520, 420);
        _portGroup.ResumeLayout(false);
        _portGroup.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)_port).EndInit();
        ResumeLayout(false);
    }

    #endregion
}
