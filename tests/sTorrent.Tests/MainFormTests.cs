using System.Reflection;
using System.Windows.Forms;
using MonoTorrent.Client;
using sTorrent.Core;
using Xunit;

namespace sTorrent.Tests;

/// <summary>The main window as Program creates it, on a throw-away data folder.</summary>
public class MainFormTests : TestData
{
    private static readonly Type MainFormType = Type.GetType("sTorrent.MainForm, sTorrent", throwOnError: true)!;

    protected readonly AppSettings Settings;

    public MainFormTests()
    {
        // xunit runs a shadow copy of the program; the Windows API stand-in has to sit beside it.
        string copy = Path.Combine(Path.GetDirectoryName(MainFormType.Assembly.Location)!, "libstwin32.so");
        if (!File.Exists(copy))
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libstwin32.so"), copy);

        Settings = AppSettings.Load();
        Settings.CheckAssociationsOnStartup = false;
        Settings.UseDownloadDirectory = true;
        Settings.DownloadDirectory = Path.Combine(Dir, "downloads");
        Settings.ShowAddDialog = false;
        Settings.ConfirmDelete = false;
    }

    protected static T Field<T>(Form form, string name) =>
        (T)MainFormType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;

    protected static object? Call(Form form, string method, params object?[] args) =>
        MainFormType.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)!.Invoke(form, args);

    protected static TorrentService Service(Form form) => Field<TorrentService>(form, "_service");
    protected static ListView List(Form form) => Field<ListView>(form, "_list");

    protected static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>Opens the window on its own UI thread, runs the body once the engine is up, then exits through the menu's path.</summary>
    protected void OnWindow(string[] args, Func<Form, Task> body)
    {
        Exception? failure = null;
        var thread = new Thread(() =>
        {
            var form = (Form)Activator.CreateInstance(MainFormType, Settings, args)!;
            form.Shown += async (_, _) =>
            {
                try
                {
                    await Until(() => Field<TorrentService?>(form, "_service") != null);
                    await body(form);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                Call(form, "ExitApplication");
            };
            Application.Run(form);
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the window did not close");
        if (failure != null)
            throw new Xunit.Sdk.XunitException(failure.ToString());
    }

    /// <summary>A torrent the service holds from an earlier run: a folder of one file, seeded.</summary>
    protected string AddEarlierTorrent(string name)
    {
        string folder = Path.Combine(Dir, "source", name);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "file.txt"), "data of " + name);
        File.WriteAllText(Path.Combine(folder, "more.txt"), "more data of " + name);
        byte[] bytes = TorrentMaker.CreateAsync(new NewTorrentOptions { SourcePath = folder }, "tests").Result;
        string torrentPath = Path.Combine(Dir, name + ".torrent");
        File.WriteAllBytes(torrentPath, bytes);
        return torrentPath;
    }

    [Fact]
    public void WindowListsTheTorrentsTheServiceHolds()
    {
        string torrentPath = AddEarlierTorrent("Earlier");
        Task.Run(async () =>
        {
            var service = await TorrentService.StartAsync(Settings);
            await service.AddTorrentFileAsync(torrentPath, new AddTorrentOptions { SavePath = Path.Combine(Dir, "source"), DataVerified = true, Label = "Docs" });
            await service.DisposeAsync();
        }).Wait();

        OnWindow([], async form =>
        {
            var list = List(form);
            await Until(() => list.Items.Count == 1);
            Assert.Equal("Earlier", list.Items[0].Text);
            Assert.Contains(Field<TreeView>(form, "_sidebar").Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()), n => n.Text == "Docs (1)");
        });

        // Exit saved the window state and the torrents.
        Assert.NotNull(AppSettings.Load().Ui.WindowBounds);
        Assert.Equal("Docs", Assert.Single(TorrentStore.Load().Torrents).Label);
    }
}
