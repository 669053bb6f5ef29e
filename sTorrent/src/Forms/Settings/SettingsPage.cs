using sTorrent.Core;
using sTorrent.Ui;

namespace sTorrent.Forms.Settings;

internal sealed record SettingsContext(TransferHistory History, IReadOnlyList<string> LabelsInUse);

/// <summary>
/// Страница диалога настроек. Страница знает только
/// свои элементы: <see cref="LoadSettings"/> наполняет их из копии настроек,
/// <see cref="SaveSettings"/> переносит обратно. Диалог клонирует настройки, открывает
/// страницу через <see cref="Bind"/> и после OK/«Применить» сохраняет и
/// применяет результат.
/// </summary>
internal class SettingsPage : UserControl
{
    /// <summary>Базовая ширина групп — вмещает текст самых длинных подписей.</summary>
    public const int GroupWidth = 500;

    /// <summary>Что-то на странице изменилось (кнопка «Применить» становится активной).</summary>
    public event Action? Changed;

    protected SettingsContext Context { get; private set; } = null!;

    public SettingsPage()
    {
        AutoScaleMode = AutoScaleMode.Dpi;
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScroll = true;
    }

    /// <summary>Открывает страницу: общий шрифт/масштаб, наполнение из настроек, «грязный» флаг.</summary>
    public void Bind(AppSettings settings, SettingsContext context)
    {
        // Context must be set before LoadSettings, because derived pages may read it while filling
        // their controls.
        Context = context;
        FormSetup.Apply(this);
        LoadSettings(settings);
        // Change handlers are attached after LoadSettings, so filling the controls from settings
        // does not raise Changed and enable Apply.
        WatchChanges(this);
    }

    protected virtual void LoadSettings(AppSettings s) { }
    public virtual void SaveSettings(AppSettings s) { }

    protected void OnChanged() => Changed?.Invoke();

    private void WatchChanges(Control parent)
    {
        foreach (Control c in parent.Controls)
        {
            switch (c)
            {
                case CheckBox b: b.CheckedChanged += (_, _) => OnChanged(); break;
                case RadioButton r: r.CheckedChanged += (_, _) => OnChanged(); break;
                case NumericUpDown n: n.ValueChanged += (_, _) => OnChanged(); break;
                case ComboBox d: d.SelectedIndexChanged += (_, _) => OnChanged(); d.TextChanged += (_, _) => OnChanged(); break;
                // Read-only text boxes are skipped because the user cannot edit them.
                case TextBoxBase tb when !tb.ReadOnly: tb.TextChanged += (_, _) => OnChanged(); break;
            }
            // Recurses into every control, including group boxes and panels, so nested inputs are
            // watched too.
            WatchChanges(c);
        }
    }

    /// <summary>Управляет элементами по состоянию флажка (галка включает то, что он разрешает).</summary>
    protected static void EnableWhen(CheckBox box, params Control[] controls)
    {
        void Update()
        {
            // A control is enabled only if the box is both checked and enabled, so disabling a
            // parent flag also disables its dependants.
            foreach (var c in controls) c.Enabled = box.Checked && box.Enabled;
        }
        box.CheckedChanged += (_, _) => Update();
        box.EnabledChanged += (_, _) => Update();
        // Runs once right away so the initial state matches the checkbox without waiting for an
        // event.
        Update();
    }

    protected void BrowseFolder(TextBox path)
    {
        using var dlg = new FolderBrowserDialog { SelectedPath = path.Text };
        if (dlg.ShowDialog(FindForm()) == DialogResult.OK) path.Text = dlg.SelectedPath;
    }

    protected static int Clamp(NumericUpDown box, int value) =>
        (int)Math.Clamp(value, box.Minimum, box.Maximum);

    /// <summary>
    /// An empty list gives Math.Clamp(index, 0, -1), which throws because min exceeds max.
    /// </summary>
    protected static void SetIndex(ComboBox box, int index) =>
        box.SelectedIndex = Math.Clamp(index, 0, box.Items.Count - 1);
}
