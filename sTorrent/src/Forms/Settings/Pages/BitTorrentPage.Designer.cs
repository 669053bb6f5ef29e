namespace sTorrent.Forms.Settings.Pages;

/// <summary>Страница "BitTorrent": протокол обмена, шифрование, uTP и scrape-запросы.</summary>
internal sealed partial class BitTorrentPage
{
    /// <summary>
    /// The tooltip is created in this container, so Dispose releases it.
    /// </summary>
    private System.ComponentModel.IContainer? components = null;

    private System.Windows.Forms.GroupBox _basicGroup;
    private System.Windows.Forms.CheckBox _dht;
    private System.Windows.Forms.CheckBox _peerExchange;
    private System.Windows.Forms.CheckBox _dhtForNewTorrents;
    private System.Windows.Forms.CheckBox _localPeerDiscovery;
    private System.Windows.Forms.CheckBox _utp;
    private System.Windows.Forms.CheckBox _scrape;
    private System.Windows.Forms.GroupBox _encryptionGroup;
    private System.Windows.Forms.Label _encryptionLabel;
    private System.Windows.Forms.ComboBox _encryption;
    private System.Windows.Forms.ToolTip _toolTip;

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
    /// Groups stack with an 8 px gap: the encryption group's y of 106 is the basic group's height
    /// of 98 plus 8.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SuspendLayout();

        // === Основные настройки BitTorrent ===
        _basicGroup = new System.Windows.Forms.GroupBox
        {
            Text = "Основные настройки BitTorrent",
            Name = "_basicGroup",
            Location = new System.Drawing.Point(0, 0),
            Size = new System.Drawing.Size(GroupWidth, 98),
            TabIndex = 0,
            TabStop = false
        };
        _basicGroup.SuspendLayout();

        _dht = new System.Windows.Forms.CheckBox
        {
            Text = "Включить сеть DHT",
            Name = "_dht",
            Location = new System.Drawing.Point(10, 22),
            Size = new System.Drawing.Size(134, 19),
            AutoSize = true,
            TabIndex = 0,
            UseVisualStyleBackColor = true
        };

        _peerExchange = new System.Windows.Forms.CheckBox
        {
            Text = "Включить обмен пирами",
            Name = "_peerExchange",
            Location = new System.Drawing.Point(255, 22),
            Size = new System.Drawing.Size(167, 19),
            AutoSize = true,
            TabIndex = 1,
            UseVisualStyleBackColor = true
        };

        _dhtForNewTorrents = new System.Windows.Forms.CheckBox
        {
            Text = "Вкл. DHT для новых торрентов",
            Name = "_dhtForNewTorrents",
            Location = new System.Drawing.Point(10, 46),
            Size = new System.Drawing.Size(196, 19),
            AutoSize = true,
            TabIndex = 2,
            UseVisualStyleBackColor = true
        };

        _localPeerDiscovery = new System.Windows.Forms.CheckBox
        {
            Text = "Поиск локальных пиров",
            Name = "_localPeerDiscovery",
            Location = new System.Drawing.Point(255, 46),
            Size = new System.Drawing.Size(163, 19),
            AutoSize = true,
            TabIndex = 3,
            UseVisualStyleBackColor = true
        };

        _utp = new System.Windows.Forms.CheckBox
        {
            Text = "Управлять скоростью [uTP]",
            Name = "_utp",
            Location = new System.Drawing.Point(10, 70),
            Size = new System.Drawing.Size(178, 19),
            AutoSize = true,
            TabIndex = 4,
            UseVisualStyleBackColor = true
        };

        _scrape = new System.Windows.Forms.CheckBox
        {
            Text = "Включить scrape-запросы",
            Name = "_scrape",
            Location = new System.Drawing.Point(255, 70),
            Size = new System.Drawing.Size(190, 19),
            AutoSize = true,
            TabIndex = 5,
            UseVisualStyleBackColor = true
        };

        _toolTip = new System.Windows.Forms.ToolTip(components);
        _toolTip.SetToolTip(_utp,
            "uTP — передача по UDP, которая сама уступает канал другим программам (браузеру, играм).\r\n" +
            "Используются оба транспорта: сначала пробуется uTP, при неудаче — TCP.");
        _toolTip.SetToolTip(_scrape,
            "Периодически спрашивать у трекеров, сколько сидов и пиров в раздаче всего.\r\n" +
            "Число показывается в скобках: «3 (120)» — подключено (всего в раздаче).\r\n" +
            "На загрузку не влияет; часть трекеров такие запросы не поддерживает.");

        _basicGroup.Controls.Add(_dht);
        _basicGroup.Controls.Add(_peerExchange);
        _basicGroup.Controls.Add(_dhtForNewTorrents);
        _basicGroup.Controls.Add(_localPeerDiscovery);
        _basicGroup.Controls.Add(_utp);
        _basicGroup.Controls.Add(_scrape);

        // === Шифрование протокола ===
        _encryptionGroup = new System.Windows.Forms.GroupBox
        {
            Text = "Шифрование протокола",
            Name = "_encryptionGroup",
            Location = new System.Drawing.Point(0, 106),
            Size = new System.Drawing.Size(GroupWidth, 56),
            TabIndex = 1,
            TabStop = false
        };
        _encryptionGroup.SuspendLayout();

        _encryptionLabel = new System.Windows.Forms.Label
        {
            Text = "Исходящие:",
            Name = "_encryptionLabel",
            Location = new System.Drawing.Point(10, 26),
            Size = new System.Drawing.Size(66, 15),
            AutoSize = true,
            TabIndex = 0
        };

        _encryption = new System.Windows.Forms.ComboBox
        {
            Name = "_encryption",
            Location = new System.Drawing.Point(338, 22),
            Size = new System.Drawing.Size(150, 23),
            DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
            TabIndex = 1
        };
        _encryption.Items.AddRange(new object[] { "Включено", "Принудительно", "Отключено" });

        _encryptionGroup.Controls.Add(_encryptionLabel);
        _encryptionGroup.Controls.Add(_encryption);

        // === Управление контролами формы ===
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        Controls.Add(_basicGroup);
        Controls.Add(_encryptionGroup);
        Name = "BitTorrentPage";
        Size = new System.Drawing.Size(520, 420);

        _basicGroup.ResumeLayout(false);
        _basicGroup.PerformLayout();
        _encryptionGroup.ResumeLayout(false);
        _encryptionGroup.PerformLayout();
        ResumeLayout(false);
    }

    #endregion
}
