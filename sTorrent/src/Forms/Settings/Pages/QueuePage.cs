/*
 * Shows the queue limits, the default seeding goal and the after-goal behaviour as number boxes
 * and checkboxes, copying them from AppSettings in LoadSettings and back in SaveSettings field by
 * field. The constructor builds the controls and then ties the after-goal upload box and the
 * stop-again checkbox to the limit checkbox through EnableWhen.
 */
using System.ComponentModel;
using System.Windows.Forms;
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages
{
    /// <summary>
    /// Очерёдность и цель раздачи: сколько активных (отдающих либо
    /// качающих) торрентов допустимо одновременно, при каком
    /// условии раздачу следует считать завершённой, и что делать, когда это случилось.
    /// </summary>
    internal sealed class QueuePage : SettingsPage
    {
        private IContainer components;
        private GroupBox _queueGroup;
        private Label _maxActiveLabel;
        private NumericUpDown _maxActive;
        private Label _maxDownloadsLabel;
        private NumericUpDown _maxDownloads;
        private Label _queueHint;
        private GroupBox _goalGroup;
        private Label _ratioLabel;
        private NumericUpDown _ratio;
        private Label _minutesLabel;
        private NumericUpDown _minutes;
        private CheckBox _prioritizeSeeding;
        private GroupBox _afterGoalGroup;
        private CheckBox _limitAfterGoal;
        private NumericUpDown _afterGoalUpload;
        private CheckBox _stopAgainAfterGoal;

        #region Конструктор/деструктор

        /// <summary>
        /// Создаёт страницу и раскладывает элементы.
        /// </summary>
        public QueuePage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, before which all three fields are still null.
            EnableWhen(_limitAfterGoal, _afterGoalUpload, _stopAgainAfterGoal);
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion Конструктор/деструктор

        /// <inheritdoc />
        protected override void LoadSettings(AppSettings s)
        {
            // Each stored number goes through Clamp with its control first, since
            // NumericUpDown.Value throws for numbers outside the control's Minimum..Maximum.
            _maxActive.Value = Clamp(_maxActive, s.MaxActiveTorrents);
            _maxDownloads.Value = Clamp(_maxDownloads, s.MaxActiveDownloads);
            // The ratio is kept in percent, so 150 here means a ratio of 1.5.
            _ratio.Value = Clamp(_ratio, s.SeedRatioPercent);
            _minutes.Value = Clamp(_minutes, s.SeedMinutes);
            _prioritizeSeeding.Checked = s.PrioritizeSeeding;

            _limitAfterGoal.Checked = s.LimitAfterGoal;
            _afterGoalUpload.Value = Clamp(_afterGoalUpload, s.AfterGoalUploadKBps);
            _stopAgainAfterGoal.Checked = s.StopAgainAfterGoal;
        }

        /// <inheritdoc />
        public override void SaveSettings(AppSettings s)
        {
            // The boxes have no decimal places, a minimum of 0 and maxima of at most 1000000, so
            // these int casts lose nothing.
            s.MaxActiveTorrents = (int)_maxActive.Value;
            s.MaxActiveDownloads = (int)_maxDownloads.Value;
            s.SeedRatioPercent = (int)_ratio.Value;
            s.SeedMinutes = (int)_minutes.Value;
            s.PrioritizeSeeding = _prioritizeSeeding.Checked;

            s.LimitAfterGoal = _limitAfterGoal.Checked;
            s.AfterGoalUploadKBps = (int)_afterGoalUpload.Value;
            s.StopAgainAfterGoal = _stopAgainAfterGoal.Checked;
        }

        #region Код дизайнера

        /// <summary>
        /// The three groups stack at y 0, 114 and 230 with heights 106, 108 and 80, leaving 8
        /// pixels between them; moving or resizing one means shifting those below it.
        /// </summary>
        private void InitializeComponent()
        {
            _queueGroup = new GroupBox();
            _maxActiveLabel = new Label();
            _maxActive = new NumericUpDown();
            _maxDownloadsLabel = new Label();
            _maxDownloads = new NumericUpDown();
            _queueHint = new Label();
            _goalGroup = new GroupBox();
            _ratioLabel = new Label();
            _ratio = new NumericUpDown();
            _minutesLabel = new Label();
            _minutes = new NumericUpDown();
            _prioritizeSeeding = new CheckBox();
            _afterGoalGroup = new GroupBox();
            _limitAfterGoal = new CheckBox();
            _afterGoalUpload = new NumericUpDown();
            _stopAgainAfterGoal = new CheckBox();
            _queueGroup.SuspendLayout();
            ((ISupportInitialize)_maxActive).BeginInit();
            ((ISupportInitialize)_maxDownloads).BeginInit();
            _goalGroup.SuspendLayout();
            ((ISupportInitialize)_ratio).BeginInit();
            ((ISupportInitialize)_minutes).BeginInit();
            _afterGoalGroup.SuspendLayout();
            ((ISupportInitialize)_afterGoalUpload).BeginInit();
            SuspendLayout();
            //
            // _queueGroup
            //
            _queueGroup.Controls.Add(_maxActiveLabel);
            _queueGroup.Controls.Add(_maxActive);
            _queueGroup.Controls.Add(_maxDownloadsLabel);
            _queueGroup.Controls.Add(_maxDownloads);
            _queueGroup.Controls.Add(_queueHint);
            _queueGroup.Location = new System.Drawing.Point(0, 0);
            _queueGroup.Name = "_queueGroup";
            _queueGroup.Size = new System.Drawing.Size(GroupWidth, 106);
            _queueGroup.TabIndex = 0;
            _queueGroup.TabStop = false;
            _queueGroup.Text = "Настройка очерёдности";
            //
            // _maxActiveLabel
            //
            _maxActiveLabel.AutoSize = true;
            _maxActiveLabel.Location = new System.Drawing.Point(10, 26);
            _maxActiveLabel.Name = "_maxActiveLabel";
            _maxActiveLabel.Size = new System.Drawing.Size(301, 15);
            _maxActiveLabel.TabIndex = 0;
            _maxActiveLabel.Text = "Максимум активных торрентов (отдач или загрузок):";
            //
            // _maxActive
            //
            _maxActive.Location = new System.Drawing.Point(418, 23);
            _maxActive.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            _maxActive.Name = "_maxActive";
            _maxActive.Size = new System.Drawing.Size(70, 23);
            _maxActive.TabIndex = 1;
            _maxActive.TextAlign = HorizontalAlignment.Right;
            //
            // _maxDownloadsLabel
            //
            _maxDownloadsLabel.AutoSize = true;
            _maxDownloadsLabel.Location = new System.Drawing.Point(10, 55);
            _maxDownloadsLabel.Name = "_maxDownloadsLabel";
            _maxDownloadsLabel.Size = new System.Drawing.Size(200, 15);
            _maxDownloadsLabel.TabIndex = 2;
            _maxDownloadsLabel.Text = "Максимум одновременных загрузок:";
            //
            // _maxDownloads
            //
            _maxDownloads.Location = new System.Drawing.Point(418, 52);
            _maxDownloads.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            _maxDownloads.Name = "_maxDownloads";
            _maxDownloads.Size = new System.Drawing.Size(70, 23);
            _maxDownloads.TabIndex = 3;
            _maxDownloads.TextAlign = HorizontalAlignment.Right;
            //
            // _queueHint
            //
            _queueHint.AutoSize = true;
            _queueHint.ForeColor = System.Drawing.SystemColors.GrayText;
            _queueHint.Location = new System.Drawing.Point(10, 81);
            _queueHint.Name = "_queueHint";
            _queueHint.Size = new System.Drawing.Size(420, 15);
            _queueHint.TabIndex = 4;
            _queueHint.Text = "0 — без ограничения. «Принудительно» запущенные торренты идут вне очереди.";
            //
            // _goalGroup
            //
            _goalGroup.Controls.Add(_ratioLabel);
            _goalGroup.Controls.Add(_ratio);
            _goalGroup.Controls.Add(_minutesLabel);
            _goalGroup.Controls.Add(_minutes);
            _goalGroup.Controls.Add(_prioritizeSeeding);
            _goalGroup.Location = new System.Drawing.Point(0, 114);
            _goalGroup.Name = "_goalGroup";
            _goalGroup.Size = new System.Drawing.Size(GroupWidth, 108);
            _goalGroup.TabIndex = 1;
            _goalGroup.TabStop = false;
            _goalGroup.Text = "Цель раздачи (по умолчанию)";
            //
            // _ratioLabel
            //
            _ratioLabel.AutoSize = true;
            _ratioLabel.Location = new System.Drawing.Point(10, 26);
            _ratioLabel.Name = "_ratioLabel";
            _ratioLabel.Size = new System.Drawing.Size(170, 15);
            _ratioLabel.TabIndex = 0;
            _ratioLabel.Text = "Минимальное соотношение, %:";
            //
            // _ratio
            //
            _ratio.Location = new System.Drawing.Point(418, 23);
            _ratio.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            _ratio.Name = "_ratio";
            _ratio.Size = new System.Drawing.Size(70, 23);
            _ratio.TabIndex = 1;
            _ratio.TextAlign = HorizontalAlignment.Right;
            //
            // _minutesLabel
            //
            _minutesLabel.AutoSize = true;
            _minutesLabel.Location = new System.Drawing.Point(10, 55);
            _minutesLabel.Name = "_minutesLabel";
            _minutesLabel.Size = new System.Drawing.Size(203, 15);
            _minutesLabel.TabIndex = 2;
            _minutesLabel.Text = "Минимальное время раздачи, мин:";
            //
            // _minutes
            //
            _minutes.Location = new System.Drawing.Point(418, 52);
            _minutes.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            _minutes.Name = "_minutes";
            _minutes.Size = new System.Drawing.Size(70, 23);
            _minutes.TabIndex = 3;
            _minutes.TextAlign = HorizontalAlignment.Right;
            //
            // _prioritizeSeeding
            //
            _prioritizeSeeding.AutoSize = true;
            _prioritizeSeeding.Location = new System.Drawing.Point(10, 80);
            _prioritizeSeeding.Name = "_prioritizeSeeding";
            _prioritizeSeeding.Size = new System.Drawing.Size(227, 19);
            _prioritizeSeeding.TabIndex = 4;
            _prioritizeSeeding.Text = "Приоритет раздач перед загрузками";
            _prioritizeSeeding.UseVisualStyleBackColor = true;
            //
            // _afterGoalGroup
            //
            _afterGoalGroup.Controls.Add(_limitAfterGoal);
            _afterGoalGroup.Controls.Add(_afterGoalUpload);
            _afterGoalGroup.Controls.Add(_stopAgainAfterGoal);
            _afterGoalGroup.Location = new System.Drawing.Point(0, 230);
            _afterGoalGroup.Name = "_afterGoalGroup";
            _afterGoalGroup.Size = new System.Drawing.Size(GroupWidth, 80);
            _afterGoalGroup.TabIndex = 2;
            _afterGoalGroup.TabStop = false;
            _afterGoalGroup.Text = "По завершении раздачи торрента";
            //
            // _limitAfterGoal
            //
            _limitAfterGoal.AutoSize = true;
            _limitAfterGoal.Location = new System.Drawing.Point(10, 25);
            _limitAfterGoal.Name = "_limitAfterGoal";
            _limitAfterGoal.Size = new System.Drawing.Size(242, 19);
            _limitAfterGoal.TabIndex = 0;
            _limitAfterGoal.Text = "Ограничить раздачу до (КБ/с) [0: стоп]:";
            _limitAfterGoal.UseVisualStyleBackColor = true;
            //
            // _afterGoalUpload
            //
            _afterGoalUpload.Location = new System.Drawing.Point(418, 23);
            _afterGoalUpload.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            _afterGoalUpload.Name = "_afterGoalUpload";
            _afterGoalUpload.Size = new System.Drawing.Size(70, 23);
            _afterGoalUpload.TabIndex = 1;
            _afterGoalUpload.TextAlign = HorizontalAlignment.Right;
            //
            // _stopAgainAfterGoal
            //
            _stopAgainAfterGoal.AutoSize = true;
            _stopAgainAfterGoal.Location = new System.Drawing.Point(10, 52);
            _stopAgainAfterGoal.Name = "_stopAgainAfterGoal";
            _stopAgainAfterGoal.Size = new System.Drawing.Size(383, 19);
            _stopAgainAfterGoal.TabIndex = 2;
            _stopAgainAfterGoal.Text = "Снова останавливать раздачу, запущенную после достижения цели";
            _stopAgainAfterGoal.UseVisualStyleBackColor = true;
            //
            // QueuePage
            //
            AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(_queueGroup);
            Controls.Add(_goalGroup);
            Controls.Add(_afterGoalGroup);
            Name = "QueuePage";
            Size = new System.Drawing.Size(520, 420);
            _queueGroup.ResumeLayout(false);
            _queueGroup.PerformLayout();
            ((ISupportInitialize)_maxActive).EndInit();
            ((ISupportInitialize)_maxDownloads).EndInit();
            _goalGroup.ResumeLayout(false);
            _goalGroup.PerformLayout();
            ((ISupportInitialize)_ratio).EndInit();
            ((ISupportInitialize)_minutes).EndInit();
            _afterGoalGroup.ResumeLayout(false);
            _afterGoalGroup.PerformLayout();
            ((ISupportInitialize)_afterGoalUpload).EndInit();
            ResumeLayout(false);
        }

        #endregion Код дизайнера
    }
}
