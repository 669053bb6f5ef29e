/*
 * Copies the interface options of AppSettings onto this page's controls and back. LoadSettings
 * puts each flag into its check box and each double-click action into a combo box, and
 * SaveSettings writes the same values back in the same groups. InitializeComponent builds the
 * controls in the constructor, so both methods depend on construction having finished. Combo box
 * positions stand for DoubleClickAction values through plain int casts in both directions.
 */
using System.Windows.Forms;
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages;

internal sealed partial class InterfacePage : SettingsPage
{
    public InterfacePage()
    {
        // Creates every control that LoadSettings and SaveSettings read and write, so it must run
        // before either of them.
        InitializeComponent();
    }

    protected override void LoadSettings(AppSettings s)
    {
        _confirmDelete.Checked = s.ConfirmDelete;
        _confirmDeleteTracker.Checked = s.ConfirmDeleteTracker;
        _confirmExit.Checked = s.ConfirmExit;
        _alternateRowColors.Checked = s.AlternateRowColors;
        _speedInTitle.Checked = s.SpeedInTitle;
        _limitsInStatusBar.Checked = s.LimitsInStatusBar;

        _closeToTray.Checked = s.CloseToTray;
        _minimizeToTray.Checked = s.MinimizeToTray;
        _showTrayIcon.Checked = s.ShowTrayIcon;
        _singleClickTrayOpen.Checked = s.SingleClickTrayOpen;
        _notifyOnComplete.Checked = s.NotifyOnComplete;
        _activateOnBalloonClick.Checked = s.ActivateOnBalloonClick;

        _dontStartAutomatically.Checked = s.DontStartAutomatically;
        _activateOnAdd.Checked = s.ActivateOnAdd;
        _showAddDialog.Checked = s.ShowAddDialog;

        // The enum value is used directly as the item position, so the order of the five designer
        // items must match DoubleClickAction's numbering.
        SetIndex(_doubleClickSeeding, (int)s.DoubleClickSeeding);
        SetIndex(_doubleClickDownloading, (int)s.DoubleClickDownloading);
    }

    public override void SaveSettings(AppSettings s)
    {
        s.ConfirmDelete = _confirmDelete.Checked;
        s.ConfirmDeleteTracker = _confirmDeleteTracker.Checked;
        s.ConfirmExit = _confirmExit.Checked;
        s.AlternateRowColors = _alternateRowColors.Checked;
        s.SpeedInTitle = _speedInTitle.Checked;
        s.LimitsInStatusBar = _limitsInStatusBar.Checked;

        s.CloseToTray = _closeToTray.Checked;
        s.MinimizeToTray = _minimizeToTray.Checked;
        s.ShowTrayIcon = _showTrayIcon.Checked;
        s.SingleClickTrayOpen = _singleClickTrayOpen.Checked;
        s.NotifyOnComplete = _notifyOnComplete.Checked;
        s.ActivateOnBalloonClick = _activateOnBalloonClick.Checked;

        s.DontStartAutomatically = _dontStartAutomatically.Checked;
        s.ActivateOnAdd = _activateOnAdd.Checked;
        s.ShowAddDialog = _showAddDialog.Checked;

        // This is the reverse of the load cast: the selected position becomes the action, so
        // choosing the third item (index 2) stores DoubleClickAction value 2.
        s.DoubleClickSeeding = (DoubleClickAction)_doubleClickSeeding.SelectedIndex;
        s.DoubleClickDownloading = (DoubleClickAction)_doubleClickDownloading.SelectedIndex;
    }
}
