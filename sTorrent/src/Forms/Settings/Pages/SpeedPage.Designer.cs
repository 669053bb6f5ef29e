#nullable disable

namespace sTorrent.Forms.Settings.Pages;

partial class SpeedPage
{
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.GroupBox _uploadGroup;
    private System.Windows.Forms.Label _maxUploadLabel;
    private System.Windows.Forms.NumericUpDown _maxUpload;
    private System.Windows.Forms.CheckBox _idleUpload;
    private System.Windows.Forms.NumericUpDown _idleUploadValue;

    private System.Windows.Forms.GroupBox _downloadGroup;
    private System.Windows.Forms.Label _maxDownloadLabel;
    private System.Windows.Forms.NumericUpDown _maxDownload;

    private System.Windows.Forms.GroupBox _connectionsGroup;
    private System.Windows.Forms.Label _maxConnectionsLabel;
    private System.Windows.Forms.NumericUpDown _maxConnections;
    private System.Windows.Forms.Label _maxPeersLabel;
    private System.Windows.Forms.NumericUpDown _maxPeers;
    private System.Windows.Forms.Label _uploadSlotsLabel;
    private System.Windows.Forms.NumericUpDown _uploadSlots;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _uploadGroup = new System.Windows.Forms.GroupBox();
        _maxUploadLabel = new System.Windows.Forms.Label();
        _maxUpload = new System.Windows.Forms.NumericUpDown();
        _idleUpload = new System.Windows.Forms.CheckBox();
        _idleUploadValue = new System.Windows.Forms.NumericUpDown();
        _downloadGroup = new System.Windows.Forms.GroupBox();
        _maxDownloadLabel = new System.Windows.Forms.Label();
        _maxDownload = new System.Windows.Forms.NumericUpDown();
        _connectionsGroup = new System.Windows.Forms.GroupBox();
        _maxConnectionsLabel = new System.Windows.Forms.Label();
        _maxConnections = new System.Windows.Forms.NumericUpDown();
        _maxPeersLabel = new System.Windows.Forms.Label();
        _maxPeers = new System.Windows.Forms.NumericUpDown();
        _uploadSlotsLabel = new System.Windows.Forms.Label();
        _uploadSlots = new System.Windows.Forms.NumericUpDown();
        _uploadGroup.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(_maxUpload)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(_idleUploadValue)).BeginInit();
        _downloadGroup.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(_maxDownload)).BeginInit();
        _connectionsGroup.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(_maxConnections)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(_maxPeers)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(_uploadSlots)).BeginInit();
        SuspendLayout();
        //
        // _uploadGroup
        //
        _uploadGroup.Controls.Add(_maxUploadLabel);
        _uploadGroup.Controls.Add(_maxUpload);
        _uploadGroup.Controls.Add(_idleUpload);
        _uploadGroup.Controls.Add(_idleUploadValue);
        _uploadGroup.Location = new System.Drawing.Point(0, 0);
        _uploadGroup.Name = "_uploadGroup";
        _uploadGroup.Size = new System.Drawing.Size(GroupWidth, 84);
        _uploadGroup.TabIndex = 0;
        _uploadGroup.TabStop = false;
        _uploadGroup.Text = "Общее ограничение скорости отдачи";
        //
        // _maxUploadLabel
        //
        _maxUploadLabel.AutoSize = true;
        _maxUploadLabel.Location = new System.Drawing.Point(10, 26);
        _maxUploadLabel.Name = "_maxUploadLabel";
        _maxUploadLabel.Size = new System.Drawing.Size(284, 15);
        _maxUploadLabel.TabIndex = 0;
        _maxUploadLabel.Text = "Макс. скорость отдачи, КБ/с (0 = неограниченно):";
        //
        // _maxUpload
        //
        _maxUpload.Location = new System.Drawing.Point(398, 23);
        _maxUpload.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
        _maxUpload.Name = "_maxUpload";
        _maxUpload.Size = new System.Drawing.Size(90, 23);
        _maxUpload.TabIndex = 1;
        _maxUpload.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        //
        // _idleUpload
        //
        _idleUpload.AutoSize = true;
        _idleUpload.Location = new System.Drawing.Point(10, 54);
        _idleUpload.Name = "_idleUpload";
        _idleUpload.Size = new System.Drawing.Size(257, 19);
        _idleUpload.TabIndex = 2;
        _idleUpload.Text = "Скорость отдачи, если нет загрузок, КБ/с:";
        _idleUpload.UseVisualStyleBackColor = true;
        //
        // _idleUploadValue
        //
        _idleUploadValue.Location = new System.Drawing.Point(398, 52);
        _idleUploadValue.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
        _idleUploadValue.Name = "_idleUploadValue";
        _idleUploadValue.Size = new System.Drawing.Size(90, 23);
        _idleUploadValue.TabIndex = 3;
        _idleUploadValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        //
        // _downloadGroup
        //
        _downloadGroup.Controls.Add(_maxDownloadLabel);
        _downloadGroup.Controls.Add(_maxDownload);
        _downloadGroup.Location = new System.Drawing.Point(0, 92);
        _downloadGroup.Name = "_downloadGroup";
        _downloadGroup.Size = new System.Drawing.Size(GroupWidth, 56);
        _downloadGroup.TabIndex = 1;
        _downloadGroup.TabStop = false;
        _downloadGroup.Text = "Общее ограничение скорости загрузки";
        //
        // _maxDownloadLabel
        //
        _maxDownloadLabel.AutoSize = true;
        _maxDownloadLabel.Location = new System.Drawing.Point(10, 26);
        _maxDownloadLabel.Name = "_maxDownloadLabel";
        _maxDownloadLabel.Size = new System.Drawing.Size(293, 15);
        _maxDownloadLabel.TabIndex = 0;
        _maxDownloadLabel.Text = "Макс. скорость загрузок, КБ/с (0 = неограниченно):";
        //
        // _maxDownload
        //
        _maxDownload.Location = new System.Drawing.Point(398, 23);
        _maxDownload.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
        _maxDownload.Name = "_maxDownload";
        _maxDownload.Size = new System.Drawing.Size(90, 23);
        _maxDownload.TabIndex = 1;
        _maxDownload.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        //
        // _connectionsGroup
        //
        _connectionsGroup.Controls.Add(_maxConnectionsLabel);
        _connectionsGroup.Controls.Add(_maxConnections);
        _connectionsGroup.Controls.Add(_maxPeersLabel);
        _connectionsGroup.Controls.Add(_maxPeers);
        _connectionsGroup.Controls.Add(_uploadSlotsLabel);
        _connectionsGroup.Controls.Add(_uploadSlots);
        _connectionsGroup.Location = new System.Drawing.Point(0, 156);
        _connectionsGroup.Name = "_connectionsGroup";
        _connectionsGroup.Size = new System.Drawing.Size(GroupWidth, 114);
        _connectionsGroup.TabIndex = 2;
        _connectionsGroup.TabStop = false;
        _connectionsGroup.Text = "Число соединений";
        //
        // _maxConnectionsLabel
        //
        _maxConnectionsLabel.AutoSize = true;
        _maxConnectionsLabel.Location = new System.Drawing.Point(10, 26);
        _maxConnectionsLabel.Name = "_maxConnectionsLabel";
        _maxConnectionsLabel.Size = new System.Drawing.Size(190, 15);
        _maxConnectionsLabel.TabIndex = 0;
        _maxConnectionsLabel.Text = "Максимальное число соединений:";
        //
        // _maxConnections
        //
        _maxConnections.Location = new System.Drawing.Point(418, 23);
        _maxConnections.Maximum = new decimal(new int[] { 5000, 0, 0, 0 });
        _maxConnections.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
        _maxConnections.Name = "_maxConnections";
        _maxConnections.Size = new System.Drawing.Size(70, 23);
        _maxConnections.TabIndex = 1;
        _maxConnections.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        _maxConnections.Value = new decimal(new int[] { 10, 0, 0, 0 });
        //
        // _maxPeersLabel
        //
        _maxPeersLabel.AutoSize = true;
        _maxPeersLabel.Location = new System.Drawing.Point(10, 55);
        _maxPeersLabel.Name = "_maxPeersLabel";
        _maxPeersLabel.Size = new System.Drawing.Size(298, 15);
        _maxPeersLabel.TabIndex = 2;
        _maxPeersLabel.Text = "Максимум присоединённых пиров на один торрент:";
        //
        // _maxPeers
        //
        _maxPeers.Location = new System.Drawing.Point(418, 52);
        _maxPeers.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
        _maxPeers.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
        _maxPeers.Name = "_maxPeers";
        _maxPeers.Size = new System.Drawing.Size(70, 23);
        _maxPeers.TabIndex = 3;
        _maxPeers.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        _maxPeers.Value = new decimal(new int[] { 2, 0, 0, 0 });
        //
        // _uploadSlotsLabel
        //
        _uploadSlotsLabel.AutoSize = true;
        _uploadSlotsLabel.Location = new System.Drawing.Point(10, 84);
        _uploadSlotsLabel.Name = "_uploadSlotsLabel";
        _uploadSlotsLabel.Size = new System.Drawing.Size(214, 15);
        _uploadSlotsLabel.TabIndex = 4;
        _uploadSlotsLabel.Text = "Число слотов отдачи на один торрент:";
        //
        // _uploadSlots
        //
        _uploadSlots.Location = new System.Drawing.Point(418, 81);
        _uploadSlots.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        _uploadSlots.Name = "_uploadSlots";
        _uploadSlots.Size = new System.Drawing.Size(70, 23);
        _uploadSlots.TabIndex = 5;
        _uploadSlots.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        _uploadSlots.Value = new decimal(new int[] { 1, 0, 0, 0 });
        //
        // SpeedPage
        //
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        Controls.Add(_uploadGroup);
        Controls.Add(_downloadGroup);
        Controls.Add(_connectionsGroup);
        Name = "SpeedPage";
        Size = new System.Drawing.Size(520, 420);
        _uploadGroup.ResumeLayout(false);
        _uploadGroup.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(_maxUpload)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(_idleUploadValue)).EndInit();
        _downloadGroup.ResumeLayout(false);
        _downloadGroup.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(_maxDownload)).EndInit();
        _connectionsGroup.ResumeLayout(false);
        _connectionsGroup.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(_maxConnections)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(_maxPeers)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(_uploadSlots)).EndInit();
        ResumeLayout(false);
    }
}
