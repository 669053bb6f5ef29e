/*
 * Lets the user enter two command lines, one run on torrent completion and one on state changes,
 * copied as typed between AppSettings and the text boxes with no checking. The hint below them
 * lists the placeholders they may contain.
 */
using System.ComponentModel;
using System.Windows.Forms;
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages
{
    /// <summary>
    /// «Запуск программы»: внешний скрипт на событие завершения и на смену состояния
    /// торрента.
    /// </summary>
    internal sealed class RunProgramPage : SettingsPage
    {
        private IContainer components;
        private GroupBox _runGroup;
        private Label _onCompleteLabel;
        private TextBox _onComplete;
        private Label _onStateChangeLabel;
        private TextBox _onStateChange;
        private Label _commandsHint;

        #region Конструктор/деструктор

        /// <summary>
        /// Создаёт страницу и раскладывает элементы.
        /// </summary>
        public RunProgramPage()
        {
            InitializeComponent();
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
            _onComplete.Text = s.RunOnComplete;
            _onStateChange.Text = s.RunOnStateChange;
        }

        /// <inheritdoc />
        public override void SaveSettings(AppSettings s)
        {
            // Placeholders such as %N are stored unexpanded, exactly as typed.
            s.RunOnComplete = _onComplete.Text;
            s.RunOnStateChange = _onStateChange.Text;
        }

        #region Код дизайнера

        /// <summary>
        /// In the hint, the state is a sum of flags: a started torrent that has been checked
        /// reports 1 + 8 = 9.
        /// </summary>
        private void InitializeComponent()
        {
            _runGroup = new GroupBox();
            _onCompleteLabel = new Label();
            _onComplete = new TextBox();
            _onStateChangeLabel = new Label();
            _onStateChange = new TextBox();
            _commandsHint = new Label();
            _runGroup.SuspendLayout();
            SuspendLayout();
            //
            // _runGroup
            //
            _runGroup.Controls.Add(_onCompleteLabel);
            _runGroup.Controls.Add(_onComplete);
            _runGroup.Controls.Add(_onStateChangeLabel);
            _runGroup.Controls.Add(_onStateChange);
            _runGroup.Controls.Add(_commandsHint);
            _runGroup.Location = new System.Drawing.Point(0, 0);
            _runGroup.Name = "_runGroup";
            _runGroup.Size = new System.Drawing.Size(GroupWidth, 330);
            _runGroup.TabIndex = 0;
            _runGroup.TabStop = false;
            _runGroup.Text = "Запуск программы";
            //
            // _onCompleteLabel
            //
            _onCompleteLabel.AutoSize = true;
            _onCompleteLabel.Location = new System.Drawing.Point(10, 22);
            _onCompleteLabel.Name = "_onCompleteLabel";
            _onCompleteLabel.Size = new System.Drawing.Size(300, 15);
            _onCompleteLabel.TabIndex = 0;
            _onCompleteLabel.Text = "Запустить эту программу по завершении торрента:";
            //
            // _onComplete
            //
            _onComplete.Location = new System.Drawing.Point(10, 40);
            _onComplete.Name = "_onComplete";
            _onComplete.Size = new System.Drawing.Size(478, 23);
            _onComplete.TabIndex = 1;
            //
            // _onStateChangeLabel
            //
            _onStateChangeLabel.AutoSize = true;
            _onStateChangeLabel.Location = new System.Drawing.Point(10, 72);
            _onStateChangeLabel.Name = "_onStateChangeLabel";
            _onStateChangeLabel.Size = new System.Drawing.Size(340, 15);
            _onStateChangeLabel.TabIndex = 2;
            _onStateChangeLabel.Text = "Выполнить эту программу при изменении состояния торрента:";
            //
            // _onStateChange
            //
            _onStateChange.Location = new System.Drawing.Point(10, 90);
            _onStateChange.Name = "_onStateChange";
            _onStateChange.Size = new System.Drawing.Size(478, 23);
            _onStateChange.TabIndex = 3;
            //
            // _commandsHint
            //
            _commandsHint.AutoSize = true;
            _commandsHint.ForeColor = System.Drawing.SystemColors.GrayText;
            _commandsHint.Location = new System.Drawing.Point(10, 124);
            _commandsHint.MaximumSize = new System.Drawing.Size(480, 0);
            _commandsHint.Name = "_commandsHint";
            _commandsHint.Size = new System.Drawing.Size(478, 195);
            _commandsHint.TabIndex = 4;
            _commandsHint.Text = "Допустимые команды:\r\n%F — имя загруженного файла (для торрентов с одним файлом)\r\n%D — папка с сохранёнными файлами\r\n%N — название торрента\r\n%S — состояние торрента\r\n%L — метка\r\n%T — трекер\r\n%M — строка статуса (как в колонке статуса)\r\n%I — hex-кодированный инфо-хеш\r\n\r\nСостояние — это сумма: начато = 1, проверка = 2, старт после проверки = 4, проверено = 8, ошибка = 16, приостановлено = 32, в очереди = 64, загружено = 128.";
            //
            // RunProgramPage
            //
            AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(_runGroup);
            Name = "RunProgramPage";
            Size = new System.Drawing.Size(520, 420);
            _runGroup.ResumeLayout(false);
            _runGroup.PerformLayout();
            ResumeLayout(false);
        }

        #endregion Код дизайнера
    }
}
