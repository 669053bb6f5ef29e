/*
 * Maps BitTorrent options of AppSettings onto this page's checkboxes and encryption drop-down:
 * LoadSettings fills the controls, SaveSettings writes them back.
 */
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages;

/// <summary>Страница "BitTorrent": протокол обмена, шифрование, uTP и scrape-запросы.</summary>
internal sealed partial class BitTorrentPage : SettingsPage
{
    public BitTorrentPage()
    {
        InitializeComponent();
        // Runs after InitializeComponent, because the DHT checkboxes are null until the designer
        // code creates them.
        EnableWhen(_dht, _dhtForNewTorrents);
    }

    protected override void LoadSettings(AppSettings s)
    {
        _dht.Checked = s.EnableDht;
        _peerExchange.Checked = s.EnablePeerExchange;
        _dhtForNewTorrents.Checked = s.EnableDhtForNewTorrents;
        _localPeerDiscovery.Checked = s.EnableLocalPeerDiscovery;
        _utp.Checked = s.EnableUtp;
        _scrape.Checked = s.EnableScrape;
        SetIndex(_encryption, (int)s.Encryption);
    }

    public override void SaveSettings(AppSettings s)
    {
        s.EnableDht = _dht.Checked;
        s.EnablePeerExchange = _peerExchange.Checked;
        s.EnableDhtForNewTorrents = _dhtForNewTorrents.Checked;
        s.EnableLocalPeerDiscovery = _localPeerDiscovery.Checked;
        s.EnableUtp = _utp.Checked;
        s.EnableScrape = _scrape.Checked;
        // The combo index is cast straight to EncryptionMode, so the designer's item order must
        // match the enum's numbering.
        s.Encryption = (EncryptionMode)_encryption.SelectedIndex;
    }
}
