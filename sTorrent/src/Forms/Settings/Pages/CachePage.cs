/*
 * Loads and saves the cache-size override and the size in MB; the read-cache checkbox is only
 * reset, never saved.
 */
using sTorrent.Core;

namespace sTorrent.Forms.Settings.Pages;

/// <summary>Страница "Кэш": размер кэша и заготовка под будущие настройки кэширования.</summary>
internal sealed partial class CachePage : SettingsPage
{
    public CachePage()
    {
        InitializeComponent();
        EnableWhen(_overrideSize, _size);
    }

    protected override void LoadSettings(AppSettings s)
    {
        _overrideSize.Checked = s.OverrideCacheSize;
        // Setting Value outside the control's 1–2047 range throws, so the stored size goes through
        // Clamp together with the control.
        _size.Value = Clamp(_size, s.CacheSizeMB);
        _cacheReads.Checked = false;
    }

    public override void SaveSettings(AppSettings s)
    {
        s.OverrideCacheSize = _overrideSize.Checked;
        s.CacheSizeMB = (int)_size.Value;
    }
}
