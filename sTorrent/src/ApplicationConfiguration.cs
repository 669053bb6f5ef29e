namespace sTorrent;

/// <summary>What the .NET WinForms SDK generates for Program; net48 needs it written out.</summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
