using System.Runtime.CompilerServices;

namespace sTorrent.Ui;

/// <summary>
/// Common look of forms and settings pages, applied after InitializeComponent (which sets each
/// one's DPI scaling).
/// </summary>
internal static class FormSetup
{
    private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

    /// <summary>
    /// The system UI font family (Segoe UI on Windows) at the 9 pt the layouts are made for; the
    /// system size itself differs by host (11 pt under Mono).
    /// </summary>
    public static void Apply(Control control) => control.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 9F);

    /// <summary>
    /// Control.LogicalToDeviceUnits where the runtime has it. Mono's WinForms lacks the method and
    /// draws at 96 dpi, where logical and device units are the same.
    /// </summary>
    public static int LogicalToDeviceUnits(Control control, int value) => IsMono ? value : DeviceUnits(control, value);

    // Kept apart so that Mono never compiles the call it cannot resolve.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int DeviceUnits(Control control, int value) => control.LogicalToDeviceUnits(value);
}
