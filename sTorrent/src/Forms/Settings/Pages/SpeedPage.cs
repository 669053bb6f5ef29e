/*
 * Copies upload, download and connection limits from AppSettings into the numeric controls and
 * checkbox built in InitializeComponent, and writes the edited values back in SaveSettings; both
 * methods go through the same seven settings.
 */
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages;

internal sealed partial class SpeedPage : SettingsPage
{
    public SpeedPage()
    {
        InitializeComponent();

        EnableWhen(_idleUpload, _idleUploadValue);
    }

    /// <summary>
    /// NumericUpDown.Value throws on numbers outside a control's Minimum..Maximum, so each stored
    /// value goes through Clamp first; for example, a stored 0 connections meets Minimum 10.
    /// </summary>
    protected override void LoadSettings(AppSettings s)
    {
        _maxUpload.Value = Clamp(_maxUpload, s.MaxUploadKBps);
        _idleUpload.Checked = s.UseIdleUploadLimit;
        _idleUploadValue.Value = Clamp(_idleUploadValue, s.IdleUploadKBps);
        _maxDownload.Value = Clamp(_maxDownload, s.MaxDownloadKBps);
        _maxConnections.Value = Clamp(_maxConnections, s.MaxConnections);
        _maxPeers.Value = Clamp(_maxPeers, s.MaxConnectionsPerTorrent);
        _uploadSlots.Value = Clamp(_uploadSlots, s.UploadSlotsPerTorrent);
    }

    public override void SaveSettings(AppSettings s)
    {
        // The decimal-to-int casts cannot overflow, since the largest Maximum set in the designer
        // is 10,000,000.
        s.MaxUploadKBps = (int)_maxUpload.Value;
        s.UseIdleUploadLimit = _idleUpload.Checked;
        s.IdleUploadKBps = (int)_idleUploadValue.Value;
        s.MaxDownloadKBps = (int)_maxDownload.Value;
        s.MaxConnections = (int)_maxConnections.Value;
        s.MaxConnectionsPerTorrent = (int)_maxPeers.Value;
        s.UploadSlotsPerTorrent = (int)_uploadSlots.Value;
    }
}
