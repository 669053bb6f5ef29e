using sTorrent.Core;
using sTorrent.Forms;
using System.Diagnostics;

namespace sTorrent;

static class Program
{
    /// <summary>Set when the app has to restart — Main relaunches it after the window closes.</summary>
    public static bool RestartRequested { get; set; }

    [STAThread]
    static void Main(string[] args)
    {
        Run(args);
        // The relaunch happens only after Run returns, when the window is closed and the
        // single-instance guard has been disposed, so the new process can take it.
        if (RestartRequested)
        {
            var self = Environment.ProcessPath;
            if (self != null)
            {
                Process.Start(new ProcessStartInfo(self) { UseShellExecute = false });
            }
        }
    }

    private static void Run(string[] args)
    {
        // A second instance opens no window of its own.
        using var instance = SingleInstance.TryStart(args);
        // A null result means another instance is running and has been handed the arguments.
        if (instance == null)
        {
            return;
        }

        // The named mutex is held for the app's lifetime; nothing here checks whether it was
        // already owned.
        using var _ = new Mutex(false, "sTorrent.AppMutex");

        ApplicationConfiguration.Initialize();
        Application.ThreadException += (_, e) => ShowError(e.Exception);
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Log.Error(Tr.T("Необработанная ошибка"), e.ExceptionObject as Exception);

        var settings = AppSettings.Load();
        Tr.Load(Tr.Resolve(settings.Language));
        var form = new MainForm(settings, args);
        // The second-instance listener starts only after the form is shown, so BeginInvoke has a
        // window handle to post to.
        form.Shown += (_, _) => instance.Listen(received => form.BeginInvoke(() =>
        {
            // A second instance's files are handled without interactive dialogs.
            form.HandleExternalArgs(received, interactive: false);
        }));
        Application.Run(form);
    }

    /// <summary>One error dialog at a time, even if several errors cascade in a row.</summary>
    private static bool _showingError;

    private static void ShowError(Exception ex)
    {
        Log.Error(Tr.T("Ошибка"), ex);
        // Every error is logged, but only the first of a cascade opens a dialog; later ones are
        // dropped until it closes.
        if (_showingError)
        {
            return;
        }

        _showingError = true;
        try
        {
            MessageBox.Show(ex.Message + Tr.T("\n\nПодробности — во вкладке «Журнал»."),
                "sTorrent", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            _showingError = false;
        }
    }
}
