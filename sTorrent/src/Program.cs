/*
 * Main runs the application through Run and, once the message loop has ended, starts a fresh copy
 * of the current executable if RestartRequested was set. Run exits at once when
 * SingleInstance.TryStart returns null; otherwise it holds a named mutex, installs error handlers,
 * loads settings and language, builds MainForm and only after Shown starts listening for forwarded
 * arguments.
 */
using System.Diagnostics;
using sTorrent.Core;
using Microsoft.VisualBasic.FileIO;

namespace sTorrent;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        Run(args);
        if (RestartRequested)
        {
            // Перезапуск после обновления — новый процесс запускается уже после выхода из цикла сообщений.
            string? path = Environment.ProcessPath;
            if (path is not null)
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = false, Arguments = RestartArguments });
        }
    }

    private static void Run(string[] args)
    {
        using var instance = SingleInstance.TryStart(args);
        if (instance is null)
            return; // передан существующему экземпляру

        // Именованный мьютекс существует, пока процесс работает.
        using var running = new Mutex(false, "sTorrent.AppMutex");
        ApplicationConfiguration.Initialize();
        Application.ThreadException += (_, e) => ShowError(e.Exception);
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            Log.Error(Tr.T("Необработанная ошибка"), e.ExceptionObject as Exception);
        };

        AppSettings settings = AppSettings.Load();
        // The language must be loaded before MainForm is created, because its static Titles table
        // translates sidebar captions once, when the type is first used.
        Tr.Load(Tr.Resolve(settings.Language));

        var form = new MainForm(settings, args);
        form.Shown += (_, _) =>
        {
            // Listening starts after Shown, when the form has a handle, so BeginInvoke can post
            // forwarded lines to the UI thread.
            instance.Listen(lines => form.BeginInvoke(() => form.HandleExternalArgs(lines)));
        };
        Application.Run(form);
    }

    /// <summary>Under Mono the process is the runtime itself, which is told the program to run.</summary>
    private static string RestartArguments =>
        Type.GetType("Mono.Runtime") != null ? $"\"{typeof(Program).Assembly.Location}\"" : "";

    private static bool _showingError;

    public static bool RestartRequested { get; set; }

    private static void ShowError(Exception ex)
    {
        Log.Error(Tr.T("Ошибка"), ex);
        // An error raised while the message box is open is only logged, so the dialogs never
        // stack.
        if (_showingError)
            return;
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
