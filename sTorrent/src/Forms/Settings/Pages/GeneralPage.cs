/*
 * A settings page that shows application settings as checkboxes and a language list, writes them
 * back, and offers buttons that register the program for .torrent files and magnet links.
 * LoadSettings copies each AppSettings flag into its checkbox, fills the language list, and sets
 * the association status and version text. SaveSettings copies the checkboxes back, and changes
 * the language only when a list item is selected. Both association buttons go through Associate,
 * which runs the registration, refreshes the status label and reports the outcome in a message
 * box.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using sTorrent.Core;
using sTorrent.Updates;

namespace sTorrent.Forms.Settings.Pages
{
    // «Общие»: ассоциации торрент/магнет, автозапуск, обновления,
    // параметры загрузки и язык. Ширина групп берётся из GroupWidth.
    internal sealed class GeneralPage : SettingsPage
    {
        private System.ComponentModel.IContainer components;
        private GroupBox _integrationGroup;
        private Button _associateTorrent;
        private Button _associateMagnet;
        private Label _associationState;
        private CheckBox _checkAssociations;
        private CheckBox _startWithWindows;
        private CheckBox _startMinimized;
        private GroupBox _updatesGroup;
        private CheckBox _checkForUpdates;
        private CheckBox _autoInstallUpdates;
        private Label _versionInfo;
        private GroupBox _downloadGroup;
        private CheckBox _partialSuffix;
        private CheckBox _preallocate;
        private CheckBox _preventSleep;
        private GroupBox _languageGroup;
        private Label _languageLabel;
        private ComboBox _language;
        private Label _languageHint;

        public GeneralPage()
        {
            InitializeComponent();
        }

        protected override void LoadSettings(AppSettings s)
        {
            _checkAssociations.Checked  = s.CheckAssociationsOnStartup;
            _startWithWindows.Checked   = s.StartWithWindows;
            _startMinimized.Checked     = s.StartMinimized;
            _checkForUpdates.Checked    = s.CheckForUpdates;
            _autoInstallUpdates.Checked = s.AutoInstallUpdates;
            _partialSuffix.Checked      = s.UsePartialFileSuffix;
            _preallocate.Checked        = s.PreallocateFiles;
            _preventSleep.Checked       = s.PreventSleep;

            // The list shows each LanguageInfo's Name property while the items stay whole objects,
            // so Code is still available on save.
            _language.DisplayMember = nameof(LanguageInfo.Name);
            // Clearing first keeps repeated loads from adding the languages twice.
            _language.Items.Clear();
            foreach (var lang in Tr.Available())
                _language.Items.Add(lang);

            // If no item's Code equals the resolved code, the first language is selected instead;
            // First throws if Tr.Available returned no languages.
            string current = Tr.Resolve(s.Language);
            _language.SelectedItem = _language.Items.Cast<LanguageInfo>()
                                        .FirstOrDefault(l => l.Code == current)
                                     ?? _language.Items.Cast<LanguageInfo>().First();

            // The label reflects the association state as it is when the page loads.
            ShowAssociationState();
            _versionInfo.Text = Tr.F("Версия sTorrent: {0}. Обновления: {1}",
                AppVersion.Full, Updater.Url);
        }

        public override void SaveSettings(AppSettings s)
        {
            s.CheckAssociationsOnStartup = _checkAssociations.Checked;
            s.StartWithWindows           = _startWithWindows.Checked;
            s.StartMinimized             = _startMinimized.Checked;
            s.CheckForUpdates            = _checkForUpdates.Checked;
            s.AutoInstallUpdates         = _autoInstallUpdates.Checked;
            s.UsePartialFileSuffix       = _partialSuffix.Checked;
            s.PreallocateFiles           = _preallocate.Checked;
            s.PreventSleep               = _preventSleep.Checked;

            // If nothing is selected, s.Language keeps its previous value.
            if (_language.SelectedItem is LanguageInfo lang)
                s.Language = lang.Code;
        }

        private void ShowAssociationState()
        {
            _associationState.Text = WindowsIntegration.IsAssociated()
                ? Tr.T("Сейчас .torrent и magnet-ссылки открываются в sTorrent.")
                : Tr.T("Сейчас .torrent и magnet-ссылки открываются другой программой.");
        }

        private void OnAssociateTorrentClick(object sender, EventArgs e) =>
            Associate(WindowsIntegration.RegisterTorrentFiles, Tr.T(".torrent-файлы"));

        private void OnAssociateMagnetClick(object sender, EventArgs e) =>
            Associate(WindowsIntegration.RegisterMagnetLinks, Tr.T("magnet-ссылки"));

        /// <summary>
        /// The status label is refreshed only after register returns, so it shows the new state. If
        /// register throws, the label is left as it was and the exception message is shown in an
        /// error box.
        /// </summary>
        private void Associate(Action register, string what)
        {
            try
            {
                register();
                ShowAssociationState();
                MessageBox.Show(this,
                    Tr.F("Готово: {0} теперь открываются в sTorrent.", what),
                    Tr.T("Настройки"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Tr.T("Не удалось: ") + ex.Message,
                    Tr.T("Настройки"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose and only when it was created.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls with layout suspended until all are placed. The groups stack down
        /// the page with an 8-pixel gap: the first group runs from 0 to 132, so the next starts at
        /// 140; 140 + 96 = 236, so the third starts at 244; 244 + 98 = 342, so the language group
        /// starts at 350.
        /// </summary>
        private void InitializeComponent()
        {
            _integrationGroup = new GroupBox();
            _associateTorrent = new Button();
            _associateMagnet = new Button();
            _associationState = new Label();
            _checkAssociations = new CheckBox();
            _startWithWindows = new CheckBox();
            _startMinimized = new CheckBox();
            _updatesGroup = new GroupBox();
            _checkForUpdates = new CheckBox();
            _autoInstallUpdates = new CheckBox();
            _versionInfo = new Label();
            _downloadGroup = new GroupBox();
            _partialSuffix = new CheckBox();
            _preallocate = new CheckBox();
            _preventSleep = new CheckBox();
            _languageGroup = new GroupBox();
            _languageLabel = new Label();
            _language = new ComboBox();
            _languageHint = new Label();
            _integrationGroup.SuspendLayout();
            _updatesGroup.SuspendLayout();
            _downloadGroup.SuspendLayout();
            _languageGroup.SuspendLayout();
            SuspendLayout();
            //
            // _integrationGroup
            //
            _integrationGroup.Controls.Add(_associateTorrent);
            _integrationGroup.Controls.Add(_associateMagnet);
            _integrationGroup.Controls.Add(_associationState);
            _integrationGroup.Controls.Add(_checkAssociations);
            _integrationGroup.Controls.Add(_startWithWindows);
            _integrationGroup.Controls.Add(_startMinimized);
            _integrationGroup.Location = new Point(0, 0);
            _integrationGroup.Name = "_integrationGroup";
            _integrationGroup.Size = new Size(GroupWidth, 132);
            _integrationGroup.TabIndex = 0;
            _integrationGroup.TabStop = false;
            _integrationGroup.Text = "Интеграция в Windows";
            //
            // _associateTorrent
            //
            _associateTorrent.Location = new Point(10, 22);
            _associateTorrent.Name = "_associateTorrent";
            _associateTorrent.Size = new Size(210, 27);
            _associateTorrent.TabIndex = 0;
            _associateTorrent.Text = "Ассоциировать с .torrent";
            _associateTorrent.UseVisualStyleBackColor = true;
            _associateTorrent.Click += OnAssociateTorrentClick;
            //
            // _associateMagnet
            //
            _associateMagnet.Location = new Point(226, 22);
            _associateMagnet.Name = "_associateMagnet";
            _associateMagnet.Size = new Size(210, 27);
            _associateMagnet.TabIndex = 1;
            _associateMagnet.Text = "Ассоциировать с magnet URI";
            _associateMagnet.UseVisualStyleBackColor = true;
            _associateMagnet.Click += OnAssociateMagnetClick;
            //
            // _associationState
            //
            _associationState.AutoSize = true;
            _associationState.ForeColor = SystemColors.GrayText;
            _associationState.Location = new Point(10, 55);
            _associationState.Name = "_associationState";
            _associationState.Size = new Size(286, 15);
            _associationState.TabIndex = 2;
            _associationState.Text = "Сейчас .torrent и magnet-ссылки открываются в …";
            //
            // _checkAssociations
            //
            _checkAssociations.AutoSize = true;
            _checkAssociations.Location = new Point(10, 76);
            _checkAssociations.Name = "_checkAssociations";
            _checkAssociations.Size = new Size(223, 19);
            _checkAssociations.TabIndex = 3;
            _checkAssociations.Text = "Проверять ассоциации при запуске";
            _checkAssociations.UseVisualStyleBackColor = true;
            //
            // _startWithWindows
            //
            _startWithWindows.AutoSize = true;
            _startWithWindows.Location = new Point(10, 100);
            _startWithWindows.Name = "_startWithWindows";
            _startWithWindows.Size = new Size(262, 19);
            _startWithWindows.TabIndex = 4;
            _startWithWindows.Text = "Автозагрузка sTorrent при входе в Windows";
            _startWithWindows.UseVisualStyleBackColor = true;
            //
            // _startMinimized
            //
            _startMinimized.AutoSize = true;
            _startMinimized.Location = new Point(285, 100);
            _startMinimized.Name = "_startMinimized";
            _startMinimized.Size = new Size(182, 19);
            _startMinimized.TabIndex = 5;
            _startMinimized.Text = "Запускать свёрнутым в трей";
            _startMinimized.UseVisualStyleBackColor = true;
            //
            // _updatesGroup
            //
            _updatesGroup.Controls.Add(_checkForUpdates);
            _updatesGroup.Controls.Add(_autoInstallUpdates);
            _updatesGroup.Controls.Add(_versionInfo);
            _updatesGroup.Location = new Point(0, 140);
            _updatesGroup.Name = "_updatesGroup";
            _updatesGroup.Size = new Size(GroupWidth, 96);
            _updatesGroup.TabIndex = 1;
            _updatesGroup.TabStop = false;
            _updatesGroup.Text = "Обновления";
            //
            // _checkForUpdates
            //
            _checkForUpdates.AutoSize = true;
            _checkForUpdates.Location = new Point(10, 22);
            _checkForUpdates.Name = "_checkForUpdates";
            _checkForUpdates.Size = new Size(175, 19);
            _checkForUpdates.TabIndex = 0;
            _checkForUpdates.Text = "Автопроверка обновлений";
            _checkForUpdates.UseVisualStyleBackColor = true;
            //
            // _autoInstallUpdates
            //
            _autoInstallUpdates.AutoSize = true;
            _autoInstallUpdates.Location = new Point(10, 46);
            _autoInstallUpdates.Name = "_autoInstallUpdates";
            _autoInstallUpdates.Size = new Size(398, 19);
            _autoInstallUpdates.TabIndex = 1;
            _autoInstallUpdates.Text = "Автоматически скачивать обновления и устанавливать при выходе";
            _autoInstallUpdates.UseVisualStyleBackColor = true;
            //
            // _versionInfo
            //
            _versionInfo.AutoSize = true;
            _versionInfo.ForeColor = SystemColors.GrayText;
            _versionInfo.Location = new Point(10, 71);
            _versionInfo.MaximumSize = new Size(480, 0);
            _versionInfo.Name = "_versionInfo";
            _versionInfo.Size = new Size(106, 15);
            _versionInfo.TabIndex = 2;
            _versionInfo.Text = "Версия sTorrent: …";
            //
            // _downloadGroup
            //
            _downloadGroup.Controls.Add(_partialSuffix);
            _downloadGroup.Controls.Add(_preallocate);
            _downloadGroup.Controls.Add(_preventSleep);
            _downloadGroup.Location = new Point(0, 244);
            _downloadGroup.Name = "_downloadGroup";
            _downloadGroup.Size = new Size(GroupWidth, 98);
            _downloadGroup.TabIndex = 2;
            _downloadGroup.TabStop = false;
            _downloadGroup.Text = "Параметры при загрузке";
            //
            // _partialSuffix
            //
            _partialSuffix.AutoSize = true;
            _partialSuffix.Location = new Point(10, 22);
            _partialSuffix.Name = "_partialSuffix";
            _partialSuffix.Size = new Size(321, 19);
            _partialSuffix.TabIndex = 0;
            _partialSuffix.Text = ".!mt для незавершённых файлов";
            _partialSuffix.UseVisualStyleBackColor = true;
            //
            // _preallocate
            //
            _preallocate.AutoSize = true;
            _preallocate.Location = new Point(10, 46);
            _preallocate.Name = "_preallocate";
            _preallocate.Size = new Size(170, 19);
            _preallocate.TabIndex = 1;
            _preallocate.Text = "Распределять место сразу";
            _preallocate.UseVisualStyleBackColor = true;
            //
            // _preventSleep
            //
            _preventSleep.AutoSize = true;
            _preventSleep.Location = new Point(10, 70);
            _preventSleep.Name = "_preventSleep";
            _preventSleep.Size = new Size(308, 19);
            _preventSleep.TabIndex = 2;
            _preventSleep.Text = "Запретить спящий режим при активных торрентах";
            _preventSleep.UseVisualStyleBackColor = true;
            //
            // _languageGroup
            //
            _languageGroup.Controls.Add(_languageLabel);
            _languageGroup.Controls.Add(_language);
            _languageGroup.Controls.Add(_languageHint);
            _languageGroup.Location = new Point(0, 350);
            _languageGroup.Name = "_languageGroup";
            _languageGroup.Size = new Size(GroupWidth, 76);
            _languageGroup.TabIndex = 3;
            _languageGroup.TabStop = false;
            _languageGroup.Text = "Язык интерфейса";
            //
            // _languageLabel
            //
            _languageLabel.AutoSize = true;
            _languageLabel.Location = new Point(10, 26);
            _languageLabel.Name = "_languageLabel";
            _languageLabel.Size = new Size(37, 15);
            _languageLabel.TabIndex = 0;
            _languageLabel.Text = "Язык:";
            //
            // _language
            //
            _language.DropDownStyle = ComboBoxStyle.DropDownList;
            _language.Location = new Point(110, 22);
            _language.Name = "_language";
            _language.Size = new Size(200, 23);
            _language.TabIndex = 1;
            //
            // _languageHint
            //
            _languageHint.AutoSize = true;
            _languageHint.ForeColor = SystemColors.GrayText;
            _languageHint.Location = new Point(10, 52);
            _languageHint.MaximumSize = new Size(480, 0);
            _languageHint.Name = "_languageHint";
            _languageHint.Size = new Size(268, 15);
            _languageHint.TabIndex = 2;
            _languageHint.Text = "Язык сменится после перезапуска программы.";
            //
            // GeneralPage
            //
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(_integrationGroup);
            Controls.Add(_updatesGroup);
            Controls.Add(_downloadGroup);
            Controls.Add(_languageGroup);
            Name = "GeneralPage";
            Size = new Size(503, 420);
            _integrationGroup.ResumeLayout(false);
            _integrationGroup.PerformLayout();
            _updatesGroup.ResumeLayout(false);
            _updatesGroup.PerformLayout();
            _downloadGroup.ResumeLayout(false);
            _downloadGroup.PerformLayout();
            _languageGroup.ResumeLayout(false);
            _languageGroup.PerformLayout();
            ResumeLayout(false);
        }
    }
}
