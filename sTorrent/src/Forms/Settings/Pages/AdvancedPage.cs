namespace sTorrent.Forms.Settings.Pages;

/// <summary>
/// Страница «Дополнительно»: только подсказка о подразделах «Кэширование» и
/// «Запуск программы». Раскладка — в AdvancedPage.Designer.cs.
/// </summary>
internal sealed partial class AdvancedPage : SettingsPage
{
    /// <summary>
    /// Has no LoadSettings or SaveSettings, so it changes no settings.
    /// </summary>
    public AdvancedPage()
    {
        InitializeComponent();
    }
}
