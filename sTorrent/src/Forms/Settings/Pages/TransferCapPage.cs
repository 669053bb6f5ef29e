/*
 * Settings page for a traffic quota: LoadSettings copies the quota values from AppSettings into
 * the controls, and SaveSettings writes them back, turning combo box indexes into enum values by
 * position. The history group shows download and upload totals from Context.History for the number
 * of days in the period spinner. The totals are recomputed whenever that spinner changes and after
 * a confirmed history reset. EnableWhen ties the limit group to the checkbox.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using sTorrent.Core;
using sTorrent.Ui;

namespace sTorrent.Forms.Settings.Pages;

/// <summary>
/// Page: traffic quota. Contains: the on/off switch, limit parameters, history for the
/// selected period with a reset button.
/// </summary>
internal sealed class TransferCapPage : SettingsPage
{
    private System.ComponentModel.IContainer components = null!;
    private System.Windows.Forms.GroupBox _enableGroup = null!;
    private System.Windows.Forms.CheckBox _enabled = null!;
    private System.Windows.Forms.GroupBox _limitGroup = null!;
    private System.Windows.Forms.Label _amountLabel = null!;
    private System.Windows.Forms.NumericUpDown _amount = null!;
    private System.Windows.Forms.ComboBox _unit = null!;
    private System.Windows.Forms.Label _periodLabel = null!;
    private System.Windows.Forms.NumericUpDown _period = null!;
    private System.Windows.Forms.Label _typeLabel = null!;
    private System.Windows.Forms.ComboBox _type = null!;
    private System.Windows.Forms.Label _limitHint = null!;
    private System.Windows.Forms.GroupBox _historyGroup = null!;
    private System.Windows.Forms.Label _uploadedLabel = null!;
    private System.Windows.Forms.Label _uploaded = null!;
    private System.Windows.Forms.Label _downloadedLabel = null!;
    private System.Windows.Forms.Label _downloaded = null!;
    private System.Windows.Forms.Label _totalLabel = null!;
    private System.Windows.Forms.Label _total = null!;
    private System.Windows.Forms.Label _historyPeriodLabel = null!;
    private System.Windows.Forms.Label _historyPeriod = null!;
    private System.Windows.Forms.Button _resetHistory = null!;

    public TransferCapPage()
    {
        InitializeComponent();

        EnableWhen(_enabled, _limitGroup);
    }

    protected override void LoadSettings(AppSettings s)
    {
        _enabled.Checked = s.TransferCapEnabled;
        // NumericUpDown.Value throws outside its Minimum..Maximum range (1..1000000 here), which
        // is why the stored amount goes through Clamp with the control.
        _amount.Value = Clamp(_amount, s.TransferCapAmount);
        // The index is the enum ordinal, so the item order in _unit ("МБ", "ГБ") must match
        // TransferCapUnit, because SaveSettings casts SelectedIndex back.
        SetIndex(_unit, (int)s.TransferCapUnit);
        _period.Value = Clamp(_period, s.TransferCapPeriodDays);
        SetIndex(_type, (int)s.TransferCapType);
        // Setting _period.Value fires ValueChanged only when the value differs, so the explicit
        // call refreshes the totals when the stored period equals the current one.
        ShowHistory();
    }

    public override void SaveSettings(AppSettings s)
    {
        s.TransferCapEnabled = _enabled.Checked;
        s.TransferCapAmount = (int)_amount.Value;
        s.TransferCapUnit = (TransferCapUnit)_unit.SelectedIndex;
        s.TransferCapPeriodDays = (int)_period.Value;
        s.TransferCapType = (TransferCapType)_type.SelectedIndex;
    }

    /// <summary>Traffic over the selected period from the sTorrent history.</summary>
    private void ShowHistory()
    {
        // Without a context, the labels keep their previous text.
        if (Context == null)
        {
            return;
        }

        int periodDays = (int)_period.Value;
        // The tuple comes back as downloaded then uploaded, the reverse of the label order below.
        var (downloaded, uploaded) = Context.History.Total(DateTime.Now, periodDays);
        _uploaded.Text = Format.Size(uploaded);
        _downloaded.Text = Format.Size(downloaded);
        _total.Text = Format.Size(uploaded + downloaded);
        _historyPeriod.Text = Tr.F("последние {0} дн.", periodDays);
    }

    private void OnPeriodChanged(object sender, EventArgs e)
    {
        ShowHistory();
    }

    private void OnResetHistoryClick(object sender, EventArgs e)
    {
        if (MessageBox.Show(this, Tr.T("Сбросить статистику трафика?"), Tr.T("Настройки"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        // Save follows Reset so the cleared history is persisted, and ShowHistory then refreshes
        // the labels.
        Context!.History.Reset();
        Context.History.Save();
        ShowHistory();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows form


    /// <summary>
    /// Sets the spinner ranges to 1..1000000 for the amount and 1..31 for the period, and wires the
    /// period and reset handlers.
    /// </summary>
    private void InitializeComponent()
    {
        this._enableGroup = new GroupBox();
        this._enabled = new CheckBox();
        this._limitGroup = new GroupBox();
        this._amountLabel = new Label();
        this._amount = new NumericUpDown();
        this._unit = new ComboBox();
        this._periodLabel = new Label();
        this._period = new NumericUpDown();
        this._typeLabel = new Label();
        this._type = new ComboBox();
        this._limitHint = new Label();
        this._historyGroup = new GroupBox();
        this._uploadedLabel = new Label();
        this._uploaded = new Label();
        this._downloadedLabel = new Label();
        this._downloaded = new Label();
        this._totalLabel = new Label();
        this._total = new Label();
        this._historyPeriodLabel = new Label();
        this._historyPeriod = new Label();
        this._resetHistory = new Button();
        this._enableGroup.SuspendLayout();
        this._limitGroup.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this._amount).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this._period).BeginInit();
        this._historyGroup.SuspendLayout();
        this.SuspendLayout();
        //
        // _enableGroup
        //
        this._enableGroup.Controls.Add(this._enabled);
        this._enableGroup.Location = new System.Drawing.Point(0, 0);
        this._enableGroup.Name = "_enableGroup";
        this._enableGroup.Size = new System.Drawing.Size(GroupWidth, 46);
        this._enableGroup.TabIndex = 0;
        this._enableGroup.TabStop = false;
        //
        // _enabled
        //
        this._enabled.AutoSize = true;
        this._enabled.Location = new System.Drawing.Point(10, 17);
        this._enabled.Name = "_enabled";
        this._enabled.Size = new System.Drawing.Size(142, 19);
        this._enabled.TabIndex = 0;
        this._enabled.Text = "Ограничивать полосу";
        this._enabled.UseVisualStyleBackColor = true;
        //
        // _limitGroup
        //
        this._limitGroup.Controls.Add(this._amountLabel);
        this._limitGroup.Controls.Add(this._amount);
        this._limitGroup.Controls.Add(this._unit);
        this._limitGroup.Controls.Add(this._periodLabel);
        this._limitGroup.Controls.Add(this._period);
        this._limitGroup.Controls.Add(this._typeLabel);
        this._limitGroup.Controls.Add(this._type);
        this._limitGroup.Controls.Add(this._limitHint);
        this._limitGroup.Location = new System.Drawing.Point(0, 54);
        this._limitGroup.Name = "_limitGroup";
        this._limitGroup.Size = new System.Drawing.Size(GroupWidth, 136);
        this._limitGroup.TabIndex = 1;
        this._limitGroup.TabStop = false;
        this._limitGroup.Text = "Установки ограничения";
        //
        // _amountLabel
        //
        this._amountLabel.AutoSize = true;
        this._amountLabel.Location = new System.Drawing.Point(10, 26);
        this._amountLabel.Name = "_amountLabel";
        this._amountLabel.Size = new System.Drawing.Size(123, 15);
        this._amountLabel.TabIndex = 0;
        this._amountLabel.Text = "Ограничение полосы:";
        //
        // _amount
        //
        this._amount.Location = new System.Drawing.Point(342, 23);
        this._amount.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
        this._amount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this._amount.Name = "_amount";
        this._amount.Size = new System.Drawing.Size(80, 23);
        this._amount.TabIndex = 1;
        this._amount.TextAlign = HorizontalAlignment.Right;
        this._amount.Value = new decimal(new int[] { 1, 0, 0, 0 });
        //
        // _unit
        //
        this._unit.DropDownStyle = ComboBoxStyle.DropDownList;
        this._unit.Items.AddRange(new object[] { "МБ", "ГБ" });
        this._unit.Location = new System.Drawing.Point(428, 23);
        this._unit.Name = "_unit";
        this._unit.Size = new System.Drawing.Size(60, 23);
        this._unit.TabIndex = 2;
        //
        // _periodLabel
        //
        this._periodLabel.AutoSize = true;
        this._periodLabel.Location = new System.Drawing.Point(10, 55);
        this._periodLabel.Name = "_periodLabel";
        this._periodLabel.Size = new System.Drawing.Size(78, 15);
        this._periodLabel.TabIndex = 3;
        this._periodLabel.Text = "Период (дни):";
        //
        // _period
        //
        this._period.Location = new System.Drawing.Point(428, 52);
        this._period.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
        this._period.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this._period.Name = "_period";
        this._period.Size = new System.Drawing.Size(60, 23);
        this._period.TabIndex = 4;
        this._period.TextAlign = HorizontalAlignment.Right;
        this._period.Value = new decimal(new int[] { 1, 0, 0, 0 });
        this._period.ValueChanged += this.OnPeriodChanged;
        //
        // _typeLabel
        //
        this._typeLabel.AutoSize = true;
        this._typeLabel.Location = new System.Drawing.Point(10, 84);
        this._typeLabel.Name = "_typeLabel";
        this._typeLabel.Size = new System.Drawing.Size(98, 15);
        this._typeLabel.TabIndex = 5;
        this._typeLabel.Text = "Тип ограничения:";
        //
        // _type
        //
        this._type.DropDownStyle = ComboBoxStyle.DropDownList;
        this._type.Items.AddRange(new object[] { "Отдачи", "Загрузки", "Отдачи + загрузки" });
        this._type.Location = new System.Drawing.Point(328, 81);
        this._type.Name = "_type";
        this._type.Size = new System.Drawing.Size(160, 23);
        this._type.TabIndex = 6;
        //
        // _limitHint
        //
        this._limitHint.AutoSize = true;
        this._limitHint.ForeColor = System.Drawing.SystemColors.GrayText;
        this._limitHint.Location = new System.Drawing.Point(10, 111);
        this._limitHint.Name = "_limitHint";
        this._limitHint.Size = new System.Drawing.Size(370, 15);
        this._limitHint.TabIndex = 7;
        this._limitHint.Text = "При превышении все передачи останавливаются до конца периода.";
        //
        // _historyGroup
        //
        this._historyGroup.Controls.Add(this._uploadedLabel);
        this._historyGroup.Controls.Add(this._uploaded);
        this._historyGroup.Controls.Add(this._downloadedLabel);
        this._historyGroup.Controls.Add(this._downloaded);
        this._historyGroup.Controls.Add(this._totalLabel);
        this._historyGroup.Controls.Add(this._total);
        this._historyGroup.Controls.Add(this._historyPeriodLabel);
        this._historyGroup.Controls.Add(this._historyPeriod);
        this._historyGroup.Controls.Add(this._resetHistory);
        this._historyGroup.Location = new System.Drawing.Point(0, 198);
        this._historyGroup.Name = "_historyGroup";
        this._historyGroup.Size = new System.Drawing.Size(GroupWidth, 150);
        this._historyGroup.TabIndex = 2;
        this._historyGroup.TabStop = false;
        this._historyGroup.Text = "История использования за указанный период";
        //
        // _uploadedLabel
        //
        this._uploadedLabel.AutoSize = true;
        this._uploadedLabel.Location = new System.Drawing.Point(10, 24);
        this._uploadedLabel.Name = "_uploadedLabel";
        this._uploadedLabel.Size = new System.Drawing.Size(46, 15);
        this._uploadedLabel.TabIndex = 0;
        this._uploadedLabel.Text = "Отдано:";
        //
        // _uploaded
        //
        this._uploaded.AutoSize = true;
        this._uploaded.Location = new System.Drawing.Point(200, 24);
        this._uploaded.Name = "_uploaded";
        this._uploaded.Size = new System.Drawing.Size(26, 15);
        this._uploaded.TabIndex = 1;
        this._uploaded.Text = "0 Б";
        //
        // _downloadedLabel
        //
        this._downloadedLabel.AutoSize = true;
        this._downloadedLabel.Location = new System.Drawing.Point(10, 46);
        this._downloadedLabel.Name = "_downloadedLabel";
        this._downloadedLabel.Size = new System.Drawing.Size(65, 15);
        this._downloadedLabel.TabIndex = 2;
        this._downloadedLabel.Text = "Загружено:";
        //
        // _downloaded
        //
        this._downloaded.AutoSize = true;
        this._downloaded.Location = new System.Drawing.Point(200, 46);
        this._downloaded.Name = "_downloaded";
        this._downloaded.Size = new System.Drawing.Size(26, 15);
        this._downloaded.TabIndex = 3;
        this._downloaded.Text = "0 Б";
        //
        // _totalLabel
        //
        this._totalLabel.AutoSize = true;
        this._totalLabel.Location = new System.Drawing.Point(10, 68);
        this._totalLabel.Name = "_totalLabel";
        this._totalLabel.Size = new System.Drawing.Size(122, 15);
        this._totalLabel.TabIndex = 4;
        this._totalLabel.Text = "Отдано + загружено:";
        //
        // _total
        //
        this._total.AutoSize = true;
        this._total.Location = new System.Drawing.Point(200, 68);
        this._total.Name = "_total";
        this._total.Size = new System.Drawing.Size(26, 15);
        this._total.TabIndex = 5;
        this._total.Text = "0 Б";
        //
        // _historyPeriodLabel
        //
        this._historyPeriodLabel.AutoSize = true;
        this._historyPeriodLabel.Location = new System.Drawing.Point(10, 90);
        this._historyPeriodLabel.Name = "_historyPeriodLabel";
        this._historyPeriodLabel.Size = new System.Drawing.Size(48, 15);
        this._historyPeriodLabel.TabIndex = 6;
        this._historyPeriodLabel.Text = "Период:";
        //
        // _historyPeriod
        //
        this._historyPeriod.AutoSize = true;
        this._historyPeriod.Location = new System.Drawing.Point(200, 90);
        this._historyPeriod.Name = "_historyPeriod";
        this._historyPeriod.Size = new System.Drawing.Size(100, 15);
        this._historyPeriod.TabIndex = 7;
        this._historyPeriod.Text = "последние 1 дн.";
        //
        // _resetHistory
        //
        this._resetHistory.Location = new System.Drawing.Point(10, 114);
        this._resetHistory.Name = "_resetHistory";
        this._resetHistory.Size = new System.Drawing.Size(120, 27);
        this._resetHistory.TabIndex = 8;
        this._resetHistory.Text = "Сброс истории";
        this._resetHistory.UseVisualStyleBackColor = true;
        this._resetHistory.Click += this.OnResetHistoryClick;
        //
        // TransferCapPage
        //
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.Controls.Add(this._enableGroup);
        this.Controls.Add(this._limitGroup);
        this.Controls.Add(this._historyGroup);
        this.Name = "TransferCapPage";
        this.Size = new System.Drawing.Size(520, 420);
        this._enableGroup.ResumeLayout(false);
        this._enableGroup.PerformLayout();
        this._limitGroup.ResumeLayout(false);
        this._limitGroup.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)this._amount).EndInit();
        ((System.ComponentModel.ISupportInitialize)this._period).EndInit();
        this._historyGroup.ResumeLayout(false);
        this._historyGroup.PerformLayout();
        this.ResumeLayout(false);
    }

    #endregion
}
