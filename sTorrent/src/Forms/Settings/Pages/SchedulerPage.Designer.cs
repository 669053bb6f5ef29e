#pragma warning disable CS1591

namespace sTorrent.Forms.Settings.Pages;

internal sealed partial class SchedulerPage
{
	private global::System.ComponentModel.IContainer? components = null;

	private global::System.Windows.Forms.GroupBox _enableGroup;
	private global::System.Windows.Forms.CheckBox _enabled;
	private global::System.Windows.Forms.GroupBox _graphGroup;
	private SchedulerGrid _grid;
	private global::System.Windows.Forms.Panel _fullSwatch;
	private global::System.Windows.Forms.Label _fullLabel;
	private global::System.Windows.Forms.Panel _limitedSwatch;
	private global::System.Windows.Forms.Label _limitedLabel;
	private global::System.Windows.Forms.Panel _stopSwatch;
	private global::System.Windows.Forms.Label _stopLabel;
	private global::System.Windows.Forms.Panel _seedOnlySwatch;
	private global::System.Windows.Forms.Label _seedOnlyLabel;
	private global::System.Windows.Forms.Label _gridHint;
	private global::System.Windows.Forms.GroupBox _limitsGroup;
	private global::System.Windows.Forms.Label _uploadLabel;
	private global::System.Windows.Forms.NumericUpDown _upload;
	private global::System.Windows.Forms.Label _downloadLabel;
	private global::System.Windows.Forms.NumericUpDown _download;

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
		_enableGroup = new global::System.Windows.Forms.GroupBox();
		_enabled = new global::System.Windows.Forms.CheckBox();
		_graphGroup = new global::System.Windows.Forms.GroupBox();
		_grid = new SchedulerGrid();
		_fullSwatch = new global::System.Windows.Forms.Panel();
		_fullLabel = new global::System.Windows.Forms.Label();
		_limitedSwatch = new global::System.Windows.Forms.Panel();
		_limitedLabel = new global::System.Windows.Forms.Label();
		_stopSwatch = new global::System.Windows.Forms.Panel();
		_stopLabel = new global::System.Windows.Forms.Label();
		_seedOnlySwatch = new global::System.Windows.Forms.Panel();
		_seedOnlyLabel = new global::System.Windows.Forms.Label();
		_gridHint = new global::System.Windows.Forms.Label();
		_limitsGroup = new global::System.Windows.Forms.GroupBox();
		_uploadLabel = new global::System.Windows.Forms.Label();
		_upload = new global::System.Windows.Forms.NumericUpDown();
		_downloadLabel = new global::System.Windows.Forms.Label();
		_download = new global::System.Windows.Forms.NumericUpDown();
		_enableGroup.SuspendLayout();
		_graphGroup.SuspendLayout();
		_limitsGroup.SuspendLayout();
		((global::System.ComponentModel.ISupportInitialize)_upload).BeginInit();
		((global::System.ComponentModel.ISupportInitialize)_download).BeginInit();
		SuspendLayout();
		// 
		// _enableGroup
		// 
		_enableGroup.Controls.Add(_enabled);
		_enableGroup.Location = new global::System.Drawing.Point(0, 0);
		_enableGroup.Name = "_enableGroup";
		_enableGroup.Size = new global::System.Drawing.Size(GroupWidth, 46);
		_enableGroup.TabIndex = 0;
		_enableGroup.TabStop = false;
		// 
		// _enabled
		// 
		_enabled.AutoSize = true;
		_enabled.Location = new global::System.Drawing.Point(10, 17);
		_enabled.Name = "_enabled";
		_enabled.Size = new global::System.Drawing.Size(155, 19);
		_enabled.TabIndex = 0;
		_enabled.Text = "Включить планировщик";
		_enabled.UseVisualStyleBackColor = true;
		// 
		// _graphGroup
		// 
		_graphGroup.Controls.Add(_grid);
		_graphGroup.Controls.Add(_fullSwatch);
		_graphGroup.Controls.Add(_fullLabel);
		_graphGroup.Controls.Add(_limitedSwatch);
		_graphGroup.Controls.Add(_limitedLabel);
		_graphGroup.Controls.Add(_stopSwatch);
		_graphGroup.Controls.Add(_stopLabel);
		_graphGroup.Controls.Add(_seedOnlySwatch);
		_graphGroup.Controls.Add(_seedOnlyLabel);
		_graphGroup.Controls.Add(_gridHint);
		_graphGroup.Location = new global::System.Drawing.Point(0, 54);
		_graphGroup.Name = "_graphGroup";
		_graphGroup.Size = new global::System.Drawing.Size(GroupWidth, 264);
		_graphGroup.TabIndex = 1;
		_graphGroup.TabStop = false;
		_graphGroup.Text = "График планировщика";
		// 
		// _grid
		// 
		_grid.Location = new global::System.Drawing.Point(10, 22);
		_grid.Name = "_grid";
		_grid.Size = new global::System.Drawing.Size(480, 175);
		_grid.TabIndex = 0;
		_grid.ScheduleChanged += OnScheduleChanged;
		// 
		// _fullSwatch
		// 
		_fullSwatch.BackColor = global::System.Drawing.Color.FromArgb(60, 60, 60);
		_fullSwatch.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
		_fullSwatch.Location = new global::System.Drawing.Point(36, 205);
		_fullSwatch.Name = "_fullSwatch";
		_fullSwatch.Size = new global::System.Drawing.Size(18, 18);
		_fullSwatch.TabIndex = 1;
		// 
		// _fullLabel
		// 
		_fullLabel.AutoSize = true;
		_fullLabel.Location = new global::System.Drawing.Point(58, 207);
		_fullLabel.Name = "_fullLabel";
		_fullLabel.Size = new global::System.Drawing.Size(46, 15);
		_fullLabel.TabIndex = 2;
		_fullLabel.Text = "Полный";
		// 
		// _limitedSwatch
		// 
		_limitedSwatch.BackColor = global::System.Drawing.Color.FromArgb(150, 150, 150);
		_limitedSwatch.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
		_limitedSwatch.Location = new global::System.Drawing.Point(136, 205);
		_limitedSwatch.Name = "_limitedSwatch";
		_limitedSwatch.Size = new global::System.Drawing.Size(18, 18);
		_limitedSwatch.TabIndex = 3;
		// 
		// _limitedLabel
		// 
		_limitedLabel.AutoSize = true;
		_limitedLabel.Location = new global::System.Drawing.Point(158, 207);
		_limitedLabel.Name = "_limitedLabel";
		_limitedLabel.Size = new global::System.Drawing.Size(74, 15);
		_limitedLabel.TabIndex = 4;
		_limitedLabel.Text = "Ограничение";
		// 
		// _stopSwatch
		// 
		_stopSwatch.BackColor = global::System.Drawing.Color.White;
		_stopSwatch.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
		_stopSwatch.Location = new global::System.Drawing.Point(262, 205);
		_stopSwatch.Name = "_stopSwatch";
		_stopSwatch.Size = new global::System.Drawing.Size(18, 18);
		_stopSwatch.TabIndex = 5;
		// 
		// _stopLabel
		// 
		_stopLabel.AutoSize = true;
		_stopLabel.Location = new global::System.Drawing.Point(284, 207);
		_stopLabel.Name = "_stopLabel";
		_stopLabel.Size = new global::System.Drawing.Size(30, 15);
		_stopLabel.TabIndex = 6;
		_stopLabel.Text = "Стоп";
		// 
		// _seedOnlySwatch
		// 
		_seedOnlySwatch.BackColor = global::System.Drawing.Color.FromArgb(215, 215, 215);
		_seedOnlySwatch.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
		_seedOnlySwatch.Location = new global::System.Drawing.Point(344, 205);
		_seedOnlySwatch.Name = "_seedOnlySwatch";
		_seedOnlySwatch.Size = new global::System.Drawing.Size(18, 18);
		_seedOnlySwatch.TabIndex = 7;
		// 
		// _seedOnlyLabel
		// 
		_seedOnlyLabel.AutoSize = true;
		_seedOnlyLabel.Location = new global::System.Drawing.Point(366, 207);
		_seedOnlyLabel.Name = "_seedOnlyLabel";
		_seedOnlyLabel.Size = new global::System.Drawing.Size(86, 15);
		_seedOnlyLabel.TabIndex = 8;
		_seedOnlyLabel.Text = "Только раздача";
		// 
		// _gridHint
		// 
		_gridHint.AutoSize = true;
		_gridHint.ForeColor = global::System.Drawing.SystemColors.GrayText;
		_gridHint.Location = new global::System.Drawing.Point(10, 230);
		_gridHint.MaximumSize = new global::System.Drawing.Size(480, 0);
		_gridHint.Name = "_gridHint";
		_gridHint.Size = new global::System.Drawing.Size(470, 30);
		_gridHint.TabIndex = 9;
		_gridHint.Text = "Щелчок по клетке меняет режим этого часа; протяните мышью, чтобы закрасить несколько клеток.";
		// 
		// _limitsGroup
		// 
		_limitsGroup.Controls.Add(_uploadLabel);
		_limitsGroup.Controls.Add(_upload);
		_limitsGroup.Controls.Add(_downloadLabel);
		_limitsGroup.Controls.Add(_download);
		_limitsGroup.Location = new global::System.Drawing.Point(0, 326);
		_limitsGroup.Name = "_limitsGroup";
		_limitsGroup.Size = new global::System.Drawing.Size(GroupWidth, 86);
		_limitsGroup.TabIndex = 2;
		_limitsGroup.TabStop = false;
		_limitsGroup.Text = "Настройки планировщика";
		// 
		// _uploadLabel
		// 
		_uploadLabel.AutoSize = true;
		_uploadLabel.Location = new global::System.Drawing.Point(10, 26);
		_uploadLabel.Name = "_uploadLabel";
		_uploadLabel.Size = new global::System.Drawing.Size(156, 15);
		_uploadLabel.TabIndex = 0;
		_uploadLabel.Text = "Ограничение отдачи, КБ/с:";
		// 
		// _upload
		// 
		_upload.Location = new global::System.Drawing.Point(398, 23);
		_upload.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
		_upload.Name = "_upload";
		_upload.Size = new global::System.Drawing.Size(90, 23);
		_upload.TabIndex = 1;
		_upload.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
		// 
		// _downloadLabel
		// 
		_downloadLabel.AutoSize = true;
		_downloadLabel.Location = new global::System.Drawing.Point(10, 55);
		_downloadLabel.Name = "_downloadLabel";
		_downloadLabel.Size = new global::System.Drawing.Size(166, 15);
		_downloadLabel.TabIndex = 2;
		_downloadLabel.Text = "Ограничение загрузки, КБ/с:";
		// 
		// _download
		// 
		_download.Location = new global::System.Drawing.Point(398, 52);
		_download.Maximum = new decimal(new int[] { 10000000, 0, 0, 0 });
		_download.Name = "_download";
		_download.Size = new global::System.Drawing.Size(90, 23);
		_download.TabIndex = 3;
		_download.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
		// 
		// SchedulerPage
		// 
		AutoScaleDimensions = new global::System.Drawing.SizeF(96F, 96F);
		AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Dpi;
		Controls.Add(_enableGroup);
		Controls.Add(_graphGroup);
		Controls.Add(_limitsGroup);
		Name = "SchedulerPage";
		Size = new global::System.Drawing.Size(520, 420);
		_enableGroup.ResumeLayout(false);
		_enableGroup.PerformLayout();
		_graphGroup.ResumeLayout(false);
		_graphGroup.PerformLayout();
		_limitsGroup.ResumeLayout(false);
		_limitsGroup.PerformLayout();
		((global::System.ComponentModel.ISupportInitialize)_upload).EndInit();
		((global::System.ComponentModel.ISupportInitialize)_download).EndInit();
		ResumeLayout(false);
	}
}
