using System.Windows.Forms;
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages;

sealed partial class InterfacePage : SettingsPage
{
    /// <summary>
    /// Обязательная переменная конструктора.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Освободить все используемые ресурсы.
    /// </summary>
    /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Требуемый метод для поддержки конструктора — не изменяйте 
    /// содержимое этого метода с помощью редактора кода.
    /// </summary>
    private void InitializeComponent()
    {
        _displayGroup = new GroupBox();
        _confirmDelete = new CheckBox();
        _confirmDeleteTracker = new CheckBox();
        _confirmExit = new CheckBox();
        _alternateRowColors = new CheckBox();
        _speedInTitle = new CheckBox();
        _limitsInStatusBar = new CheckBox();
        _trayGroup = new GroupBox();
        _closeToTray = new CheckBox();
        _minimizeToTray = new CheckBox();
        _showTrayIcon = new CheckBox();
        _singleClickTrayOpen = new CheckBox();
        _notifyOnComplete = new CheckBox();
        _activateOnBalloonClick = new CheckBox();
        _addGroup = new GroupBox();
        _dontStartAutomatically = new CheckBox();
        _activateOnAdd = new CheckBox();
        _showAddDialog = new CheckBox();
        _doubleClickGroup = new GroupBox();
        _doubleClickSeedingLabel = new Label();
        _doubleClickSeeding = new ComboBox();
        _doubleClickDownloadingLabel = new Label();
        _doubleClickDownloading = new ComboBox();
        _displayGroup.SuspendLayout();
        _trayGroup.SuspendLayout();
        _addGroup.SuspendLayout();
        _doubleClickGroup.SuspendLayout();
        SuspendLayout();
        //
        // _displayGroup
        //
        _displayGroup.Controls.Add(_confirmDelete);
        _displayGroup.Controls.Add(_confirmDeleteTracker);
        _displayGroup.Controls.Add(_confirmExit);
        _displayGroup.Controls.Add(_alternateRowColors);
        _displayGroup.Controls.Add(_speedInTitle);
        _displayGroup.Controls.Add(_limitsInStatusBar);
        _displayGroup.Location = new System.Drawing.Point(0, 0);
        _displayGroup.Name = "_displayGroup";
        _displayGroup.Size = new System.Drawing.Size(GroupWidth, 98);
        _displayGroup.TabIndex = 0;
        _displayGroup.TabStop = false;
        _displayGroup.Text = "Настройка отображения";
        //
        // _confirmDelete
        //
        _confirmDelete.AutoSize = true;
        _confirmDelete.Location = new System.Drawing.Point(10, 22);
        _confirmDelete.Name = "_confirmDelete";
        _confirmDelete.Size = new System.Drawing.Size(206, 19);
        _confirmDelete.TabIndex = 0;
        _confirmDelete.Text = "Запрос при удалении торрентов";
        _confirmDelete.UseVisualStyleBackColor = true;
        //
        // _confirmDeleteTracker
        //
        _confirmDeleteTracker.AutoSize = true;
        _confirmDeleteTracker.Location = new System.Drawing.Point(255, 22);
        _confirmDeleteTracker.Name = "_confirmDeleteTracker";
        _confirmDeleteTracker.Size = new System.Drawing.Size(199, 19);
        _confirmDeleteTracker.TabIndex = 1;
        _confirmDeleteTracker.Text = "Запрос при удалении трекеров";
        _confirmDeleteTracker.UseVisualStyleBackColor = true;
        //
        // _confirmExit
        //
        _confirmExit.AutoSize = true;
        _confirmExit.Location = new System.Drawing.Point(10, 46);
        _confirmExit.Name = "_confirmExit";
        _confirmExit.Size = new System.Drawing.Size(218, 19);
        _confirmExit.TabIndex = 2;
        _confirmExit.Text = "Запрос при выходе из программы";
        _confirmExit.UseVisualStyleBackColor = true;
        //
        // _alternateRowColors
        //
        _alternateRowColors.AutoSize = true;
        _alternateRowColors.Location = new System.Drawing.Point(255, 46);
        _alternateRowColors.Name = "_alternateRowColors";
        _alternateRowColors.Size = new System.Drawing.Size(196, 19);
        _alternateRowColors.TabIndex = 3;
        _alternateRowColors.Text = "Чередовать цвета фона списка";
        _alternateRowColors.UseVisualStyleBackColor = true;
        //
        // _speedInTitle
        //
        _speedInTitle.AutoSize = true;
        _speedInTitle.Location = new System.Drawing.Point(10, 70);
        _speedInTitle.Name = "_speedInTitle";
        _speedInTitle.Size = new System.Drawing.Size(194, 19);
        _speedInTitle.TabIndex = 4;
        _speedInTitle.Text = "Текущая скорость в заголовке";
        _speedInTitle.UseVisualStyleBackColor = true;
        //
        // _limitsInStatusBar
        //
        _limitsInStatusBar.AutoSize = true;
        _limitsInStatusBar.Location = new System.Drawing.Point(255, 70);
        _limitsInStatusBar.Name = "_limitsInStatusBar";
        _limitsInStatusBar.Size = new System.Drawing.Size(235, 19);
        _limitsInStatusBar.TabIndex = 5;
        _limitsInStatusBar.Text = "Лимиты скорости в строке состояния";
        _limitsInStatusBar.UseVisualStyleBackColor = true;
        //
        // _trayGroup
        //
        _trayGroup.Controls.Add(_closeToTray);
        _trayGroup.Controls.Add(_minimizeToTray);
        _trayGroup.Controls.Add(_showTrayIcon);
        _trayGroup.Controls.Add(_singleClickTrayOpen);
        _trayGroup.Controls.Add(_notifyOnComplete);
        _trayGroup.Controls.Add(_activateOnBalloonClick);
        _trayGroup.Location = new System.Drawing.Point(0, 106);
        _trayGroup.Name = "_trayGroup";
        _trayGroup.Size = new System.Drawing.Size(GroupWidth, 98);
        _trayGroup.TabIndex = 1;
        _trayGroup.TabStop = false;
        _trayGroup.Text = "Системный трей";
        //
        // _closeToTray
        //
        _closeToTray.AutoSize = true;
        _closeToTray.Location = new System.Drawing.Point(10, 22);
        _closeToTray.Name = "_closeToTray";
        _closeToTray.Size = new System.Drawing.Size(129, 19);
        _closeToTray.TabIndex = 0;
        _closeToTray.Text = "Закрывать в трей";
        _closeToTray.UseVisualStyleBackColor = true;
        //
        // _minimizeToTray
        //
        _minimizeToTray.AutoSize = true;
        _minimizeToTray.Location = new System.Drawing.Point(255, 22);
        _minimizeToTray.Name = "_minimizeToTray";
        _minimizeToTray.Size = new System.Drawing.Size(142, 19);
        _minimizeToTray.TabIndex = 1;
        _minimizeToTray.Text = "Сворачивать в трей";
        _minimizeToTray.UseVisualStyleBackColor = true;
        //
        // _showTrayIcon
        //
        _showTrayIcon.AutoSize = true;
        _showTrayIcon.Location = new System.Drawing.Point(10, 46);
        _showTrayIcon.Name = "_showTrayIcon";
        _showTrayIcon.Size = new System.Drawing.Size(178, 19);
        _showTrayIcon.TabIndex = 2;
        _showTrayIcon.Text = "Отображать значок в трее";
        _showTrayIcon.UseVisualStyleBackColor = true;
        //
        // _singleClickTrayOpen
        //
        _singleClickTrayOpen.AutoSize = true;
        _singleClickTrayOpen.Location = new System.Drawing.Point(255, 46);
        _singleClickTrayOpen.Name = "_singleClickTrayOpen";
        _singleClickTrayOpen.Size = new System.Drawing.Size(224, 19);
        _singleClickTrayOpen.TabIndex = 3;
        _singleClickTrayOpen.Text = "Открывать одним щелчком в трее";
        _singleClickTrayOpen.UseVisualStyleBackColor = true;
        //
        // _notifyOnComplete
        //
        _notifyOnComplete.AutoSize = true;
        _notifyOnComplete.Location = new System.Drawing.Point(10, 70);
        _notifyOnComplete.Name = "_notifyOnComplete";
        _notifyOnComplete.Size = new System.Drawing.Size(228, 19);
        _notifyOnComplete.TabIndex = 4;
        _notifyOnComplete.Text = "Всплывающие уведомления в трее";
        _notifyOnComplete.UseVisualStyleBackColor = true;
        //
        // _activateOnBalloonClick
        //
        _activateOnBalloonClick.AutoSize = true;
        _activateOnBalloonClick.Location = new System.Drawing.Point(255, 70);
        _activateOnBalloonClick.Name = "_activateOnBalloonClick";
        _activateOnBalloonClick.Size = new System.Drawing.Size(159, 19);
        _activateOnBalloonClick.TabIndex = 5;
        _activateOnBalloonClick.Text = "Активировать щелчком";
        _activateOnBalloonClick.UseVisualStyleBackColor = true;
        //
        // _addGroup
        //
        _addGroup.Controls.Add(_dontStartAutomatically);
        _addGroup.Controls.Add(_activateOnAdd);
        _addGroup.Controls.Add(_showAddDialog);
        _addGroup.Location = new System.Drawing.Point(0, 212);
        _addGroup.Name = "_addGroup";
        _addGroup.Size = new System.Drawing.Size(GroupWidth, 74);
        _addGroup.TabIndex = 2;
        _addGroup.TabStop = false;
        _addGroup.Text = "При добавлении торрента";
        //
        // _dontStartAutomatically
        //
        _dontStartAutomatically.AutoSize = true;
        _dontStartAutomatically.Location = new System.Drawing.Point(10, 22);
        _dontStartAutomatically.Name = "_dontStartAutomatically";
        _dontStartAutomatically.Size = new System.Drawing.Size(234, 19);
        _dontStartAutomatically.TabIndex = 0;
        _dontStartAutomatically.Text = "Не запускать загрузки автоматически";
        _dontStartAutomatically.UseVisualStyleBackColor = true;
        //
        // _activateOnAdd
        //
        _activateOnAdd.AutoSize = true;
        _activateOnAdd.Location = new System.Drawing.Point(255, 22);
        _activateOnAdd.Name = "_activateOnAdd";
        _activateOnAdd.Size = new System.Drawing.Size(202, 19);
        _activateOnAdd.TabIndex = 1;
        _activateOnAdd.Text = "Активировать окно программы";
        _activateOnAdd.UseVisualStyleBackColor = true;
        //
        // _showAddDialog
        //
        _showAddDialog.AutoSize = true;
        _showAddDialog.Location = new System.Drawing.Point(10, 46);
        _showAddDialog.Name = "_showAddDialog";
        _showAddDialog.Size = new System.Drawing.Size(264, 19);
        _showAddDialog.TabIndex = 2;
        _showAddDialog.Text = "Отображать окно с содержимым торрента";
        _showAddDialog.UseVisualStyleBackColor = true;
        //
        // _doubleClickGroup
        //
        _doubleClickGroup.Controls.Add(_doubleClickSeedingLabel);
        _doubleClickGroup.Controls.Add(_doubleClickSeeding);
        _doubleClickGroup.Controls.Add(_doubleClickDownloadingLabel);
        _doubleClickGroup.Controls.Add(_doubleClickDownloading);
        _doubleClickGroup.Location = new System.Drawing.Point(0, 294);
        _doubleClickGroup.Name = "_doubleClickGroup";
        _doubleClickGroup.Size = new System.Drawing.Size(GroupWidth, 84);
        _doubleClickGroup.TabIndex = 3;
        _doubleClickGroup.TabStop = false;
        _doubleClickGroup.Text = "Действия при двойном щелчке";
        //
        // _doubleClickSeedingLabel
        //
        _doubleClickSeedingLabel.AutoSize = true;
        _doubleClickSeedingLabel.Location = new System.Drawing.Point(10, 25);
        _doubleClickSeedingLabel.Name = "_doubleClickSeedingLabel";
        _doubleClickSeedingLabel.Size = new System.Drawing.Size(166, 15);
        _doubleClickSeedingLabel.TabIndex = 0;
        _doubleClickSeedingLabel.Text = "Для раздаваемых торрентов:";
        //
        // _doubleClickSeeding
        //
        _doubleClickSeeding.DropDownStyle = ComboBoxStyle.DropDownList;
        _doubleClickSeeding.Items.AddRange(new object[] { "Открыть папку", "Свойства", "Запустить/остановить", "Открыть файл", "Ничего" });
        _doubleClickSeeding.Location = new System.Drawing.Point(288, 22);
        _doubleClickSeeding.Name = "_doubleClickSeeding";
        _doubleClickSeeding.Size = new System.Drawing.Size(200, 23);
        _doubleClickSeeding.TabIndex = 1;
        //
        // _doubleClickDownloadingLabel
        //
        _doubleClickDownloadingLabel.AutoSize = true;
        _doubleClickDownloadingLabel.Location = new System.Drawing.Point(10, 54);
        _doubleClickDownloadingLabel.Name = "_doubleClickDownloadingLabel";
        _doubleClickDownloadingLabel.Size = new System.Drawing.Size(166, 15);
        _doubleClickDownloadingLabel.TabIndex = 2;
        _doubleClickDownloadingLabel.Text = "Для загружаемых торрентов:";
        //
        // _doubleClickDownloading
        //
        _doubleClickDownloading.DropDownStyle = ComboBoxStyle.DropDownList;
        _doubleClickDownloading.Items.AddRange(new object[] { "Открыть папку", "Свойства", "Запустить/остановить", "Открыть файл", "Ничего" });
        _doubleClickDownloading.Location = new System.Drawing.Point(288, 51);
        _doubleClickDownloading.Name = "_doubleClickDownloading";
        _doubleClickDownloading.Size = new System.Drawing.Size(200, 23);
        _doubleClickDownloading.TabIndex = 3;
        //
        // InterfacePage
        //
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add(_displayGroup);
        Controls.Add(_trayGroup);
        Controls.Add(_addGroup);
        Controls.Add(_doubleClickGroup);
        Name = "InterfacePage";
        Size = new System.Drawing.Size(520, 420);
        _displayGroup.ResumeLayout(false);
        _displayGroup.PerformLayout();
        _trayGroup.ResumeLayout(false);
        _trayGroup.PerformLayout();
        _addGroup.ResumeLayout(false);
        _addGroup.PerformLayout();
        _doubleClickGroup.ResumeLayout(false);
        _doubleClickGroup.PerformLayout();
        ResumeLayout(false);
    }

    private GroupBox _displayGroup;
    private CheckBox _confirmDelete;
    private CheckBox _confirmDeleteTracker;
    private CheckBox _confirmExit;
    private CheckBox _alternateRowColors;
    private CheckBox _speedInTitle;
    private CheckBox _limitsInStatusBar;
    private GroupBox _trayGroup;
    private CheckBox _closeToTray;
    private CheckBox _minimizeToTray;
    private CheckBox _showTrayIcon;
    private CheckBox _singleClickTrayOpen;
    private CheckBox _notifyOnComplete;
    private CheckBox _activateOnBalloonClick;
    private GroupBox _addGroup;
    private CheckBox _dontStartAutomatically;
    private CheckBox _activateOnAdd;
    private CheckBox _showAddDialog;
    private GroupBox _doubleClickGroup;
    private Label _doubleClickSeedingLabel;
    private ComboBox _doubleClickSeeding;
    private Label _doubleClickDownloadingLabel;
    private ComboBox _doubleClickDownloading;
}
