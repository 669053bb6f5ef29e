/*
 * Edits the listening port and the port-forwarding and random-port flags of AppSettings; the
 * generate button fills the port field with a random value.
 */
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages;

/// <summary>Страница "Соединение": слушающий порт с автогенерацией, проброс через UPnP/NAT-PMP.</summary>
internal sealed partial class ConnectionPage : SettingsPage
{
    public ConnectionPage()
    {
        InitializeComponent();
    }

    protected override void LoadSettings(AppSettings s)
    {
        // Value throws outside the control's 1024–65535 range, hence Clamp with the control.
        _port.Value = Clamp(_port, s.ListenPort);
        _portForwarding.Checked = s.UsePortForwarding;
        _randomPort.Checked = s.RandomPortOnStart;
    }

    public override void SaveSettings(AppSettings s)
    {
        s.ListenPort = (int)_port.Value;
        s.UsePortForwarding = _portForwarding.Checked;
        s.RandomPortOnStart = _randomPort.Checked;
    }

    private void OnGeneratePortClick(object? sender, System.EventArgs e)
    {
        // Changes only the control; the settings get this port once SaveSettings runs.
        _port.Value = PortPicker.RandomFreePort(20000, 60000);
    }
}
