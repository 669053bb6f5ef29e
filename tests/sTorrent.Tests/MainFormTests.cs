/*
 * Drives the real main window of the sTorrent assembly, found by name and worked through
 * reflection: private fields are read, private handlers are called with the form as sender, and
 * Mono's own dialog internals are reached the same way. Every window is built on one shared STA
 * thread that runs a message loop. OnWindow posts the construction there and waits in the Shown
 * handler until the window has its torrent service. It then runs the test body, calls
 * ExitApplication, and blocks the test thread until the form is disposed. A modal dialog would
 * stall a handler, so Answer arms a timer before the click, and that timer finds the dialog and
 * fills it in. Failures from the body or from an answer are carried back and rethrown on the test
 * thread.
 */
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using MonoTorrent.Client;
using sTorrent.Core;
using Xunit;

namespace sTorrent.Tests;

/// <summary>The main window as Program creates it, on a throw-away data folder.</summary>
public abstract class WindowTests : TestData
{
    /// <summary>
    /// Resolved once by assembly-qualified name; throwOnError makes a missing type fail at type
    /// initialisation instead of leaving null.
    /// </summary>
    private static readonly Type MainFormType = Type.GetType("sTorrent.MainForm, sTorrent", throwOnError: true)!;

    /// <summary>
    /// Passed as this very object to the window's constructor. Tests set options on it before
    /// OnWindow, and some change it while the window runs.
    /// </summary>
    protected readonly AppSettings Settings;
    /// <summary>
    /// Static because Answer is static and its timer tick has no test instance. OnWindow clears it
    /// on entry and checks it after the window closes.
    /// </summary>
    protected static Exception? AnswerFailure;

    protected WindowTests()
    {
        // xunit runs a shadow copy of the program; the Windows API stand-in has to sit beside it.
        string copy = Path.Combine(Path.GetDirectoryName(MainFormType.Assembly.Location)!, "libstwin32.so");
        // Copied only when missing, so later tests in the run reuse the first copy.
        if (!File.Exists(copy))
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libstwin32.so"), copy);

        // These changes stay in memory. They switch off the association check, the add dialog and
        // the delete confirmation, so no unplanned dialog blocks a handler, and they send new
        // downloads to Dir/downloads.
        Settings = AppSettings.Load();
        Settings.CheckAssociationsOnStartup = false;
        Settings.UseDownloadDirectory = true;
        Settings.DownloadDirectory = Path.Combine(Dir, "downloads");
        Settings.ShowAddDialog = false;
        Settings.ConfirmDelete = false;
    }

    /// <summary>
    /// Reads a private instance field of MainForm by name; a renamed field makes GetField return
    /// null, and the call then fails with NullReferenceException.
    /// </summary>
    protected static T Field<T>(Form form, string name) =>
        (T)MainFormType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;

    /// <summary>
    /// Invokes a public or private instance method. An exception thrown inside arrives wrapped in
    /// TargetInvocationException, and void methods return null.
    /// </summary>
    protected static object? Call(Form form, string method, params object?[] args) =>
        MainFormType.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)!.Invoke(form, args);

    protected static TorrentService Service(Form form) => Field<TorrentService>(form, "_service");
    protected static ListView List(Form form) => Field<ListView>(form, "_list");

    /// <summary>
    /// Polls every 50 ms for up to 200 tries, about ten seconds, then asserts once more, so a
    /// timeout fails with the condition still false.
    /// </summary>
    protected static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>
    /// One UI thread for every window of the run: Mono's WinForms keeps to the thread that
    /// started it.
    /// </summary>
    private static readonly Lazy<Control> UiThread = new(() =>
    {
        // The thread hands its marshalling control back through this source, and the first Lazy
        // caller blocks on Result until the control exists.
        var ready = new TaskCompletionSource<Control>();
        var thread = new Thread(() =>
        {
            // The control is created on the UI thread and given a handle, so BeginInvoke on it
            // posts work to this thread's loop.
            var marshal = new Control();
            marshal.CreateControl();
            ready.SetResult(marshal);
            // A loop with no main form runs until the process ends; IsBackground keeps it from
            // holding the test run open.
            Application.Run();
        }) { IsBackground = true };
        // Clipboard access and the common dialogs need a single-threaded apartment.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return ready.Task.Result;
    });

    /// <summary>Opens the window, runs the body once the engine is up, then exits through the menu's path.</summary>
    protected void OnWindow(string[] args, Func<Form, Task> body)
    {
        // Each window starts with no answer failure left over from an earlier test.
        AnswerFailure = null;
        Exception? failure = null;
        var closed = new TaskCompletionSource<bool>();
        // Construction, Show and the body all run on the UI thread; the test thread only waits
        // below.
        UiThread.Value.BeginInvoke(new Action(() =>
        {
            // MainForm's constructor takes the settings and the command-line arguments.
            var form = (Form)Activator.CreateInstance(MainFormType, Settings, args)!;
            // Mono disposes the hidden window on the second Close without raising FormClosed.
            form.Disposed += (_, _) => closed.TrySetResult(true);
            // The engine starts on its own after the window appears, so the body waits until
            // _service is set.
            form.Shown += async (_, _) =>
            {
                try
                {
                    await Until(() => Field<TorrentService?>(form, "_service") != null);
                    await body(form);
                }
                catch (Exception ex)
                {
                    // The failure is kept rather than thrown, so the window still closes through
                    // ExitApplication below.
                    failure = ex;
                }
                // Called whether the body passed or failed, so every test leaves by the same exit
                // path, which saves the window state and the torrents.
                Call(form, "ExitApplication");
            };
            form.Show();
        }));
        // A window that never disposes fails the test after 60 s instead of hanging the run.
        Assert.True(closed.Task.Wait(TimeSpan.FromSeconds(60)), "the window did not close");
        // A body failure wins over an answer failure; either one is rethrown with its full text,
        // stack included.
        if ((failure ?? AnswerFailure) is { } error)
            throw new Xunit.Sdk.XunitException(error.ToString());
    }

    /// <summary>A torrent the service holds from an earlier run: a folder of one file, seeded.</summary>
    protected string AddEarlierTorrent(string name)
    {
        // Two files make the torrent list its files under a folder named like the torrent; the
        // data stays in Dir/source, where a save path of Dir/source finds it whole.
        string folder = Path.Combine(Dir, "source", name);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "file.txt"), "data of " + name);
        File.WriteAllText(Path.Combine(folder, "more.txt"), "more data of " + name);
        // Blocks on Result; the .torrent is written to Dir, apart from its data in Dir/source.
        byte[] bytes = TorrentMaker.CreateAsync(new NewTorrentOptions { SourcePath = folder }, "tests").Result;
        string torrentPath = Path.Combine(Dir, name + ".torrent");
        File.WriteAllBytes(torrentPath, bytes);
        return torrentPath;
    }
}

/// <summary>The window at start, and its commands, each as its menu item, button or handler runs it.</summary>
public class MainFormTests : WindowTests
{
    /// <summary>
    /// With the tray icon off, the close-to-tray test can check that hiding the window shows the
    /// icon and reopening hides it again.
    /// </summary>
    public MainFormTests() => Settings.ShowTrayIcon = false;

    [Fact]
    public void WindowListsTheTorrentsTheServiceHolds()
    {
        string torrentPath = AddEarlierTorrent("Earlier");
        // A service of the test's own adds the torrent and is disposed before the window opens, so
        // the window can learn of the torrent only from what that service stored.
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
            // Labels appear as children of the sidebar's top-level nodes, each with its torrent
            // count in brackets.
            Assert.Contains(Field<TreeView>(form, "_sidebar").Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()), n => n.Text == "Docs (1)");
        });

        // Exit saved the window state and the torrents.
        Assert.NotNull(AppSettings.Load().Ui.WindowBounds);
        // The store still holds the torrent, with its label, after the window's exit.
        Assert.Equal("Docs", Assert.Single(TorrentStore.Load().Torrents).Label);
    }

    /// <summary>Adds a torrent made from its own folder, with its data in place when seeded.</summary>
    private async Task<TorrentItem> AddAsync(Form form, string name, bool seeded = false, string label = "")
    {
        // A seeded torrent points at Dir/source, where its data already is, and DataVerified marks
        // that data as checked; otherwise the save path is left null, so there is no data yet and
        // it downloads.
        string torrentPath = AddEarlierTorrent(name);
        var item = await Service(form).AddTorrentFileAsync(torrentPath, new AddTorrentOptions
        {
            SavePath = seeded ? Path.Combine(Dir, "source") : null, DataVerified = seeded, Label = label,
        });
        // Waits for the matching state: Seeding when the data is present, Downloading otherwise.
        await Until(() => item.State == (seeded ? TorrentState.Seeding : TorrentState.Downloading));
        return item;
    }

    private static void Select(Form form, params TorrentItem[] items)
    {
        // RefreshAll runs first, so rows exist for torrents added since the last refresh. A row is
        // selected if its Tag is one of the items, and calling with none clears the selection.
        Call(form, "RefreshAll");
        foreach (ListViewItem row in List(form).Items)
            row.Selected = items.Contains(row.Tag);
    }

    /// <summary>
    /// Handlers take a sender and EventArgs, so the form stands as the sender.
    /// </summary>
    private static void Click(Form form, string handler) => Call(form, handler, form, EventArgs.Empty);

    /// <summary>Answers the next modal dialog the window opens.</summary>
    private static void Answer(Action<Form> answer)
    {
        // Arm this before the click that opens the dialog: the handler sits inside ShowDialog, and
        // this UI-thread timer keeps ticking in the modal loop, picking the newest open modal
        // form.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            if (Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal) is not { } dialog)
                return;
            // Disposed at the first dialog found, so one call answers one dialog; a dialog that
            // opens another needs a nested Answer.
            timer.Dispose();
            // An answer that throws is saved for OnWindow and its dialog closed, so the modal call
            // returns and the window can still exit.
            try { answer(dialog); }
            catch (Exception ex) { AnswerFailure = ex; dialog.Close(); }
        };
        timer.Start();
    }

    /// <summary>
    /// Every descendant control, each listed before its own children.
    /// </summary>
    private static IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

    [Fact]
    public void StartPauseStopAndForceStartActOnTheSelection() => OnWindow([], async form =>
    {
        var item = await AddAsync(form, "One");
        Select(form, item);

        // Pause, stop, start and force start run in turn on the selected torrent. Stopping also
        // clears Running in its record, and force start puts the [П] mark at the front of the
        // status text.
        Click(form, "OnPauseClick");
        await Until(() => item.State == TorrentState.Paused);
        Click(form, "OnStopClick");
        await Until(() => item.State == TorrentState.Stopped);
        Assert.False(item.Record.Running);
        Click(form, "OnStartClick");
        await Until(() => item.State == TorrentState.Downloading);
        Click(form, "OnForceStartClick");
        await Until(() => item.Record.ForceStart);
        Assert.StartsWith("[П]", item.StatusText);
    });

    [Fact]
    public void StopAllAndStartAllActOnEveryTorrent() => OnWindow([], async form =>
    {
        var one = await AddAsync(form, "One");
        var two = await AddAsync(form, "Two", seeded: true);

        // Start all brings each torrent back to its earlier kind: the empty one downloads, the
        // seeded one seeds.
        Click(form, "OnStopAllClick");
        await Until(() => one.State == TorrentState.Stopped && two.State == TorrentState.Stopped);
        Click(form, "OnStartAllClick");
        await Until(() => one.State == TorrentState.Downloading && two.State == TorrentState.Seeding);
    });

    [Fact]
    public void QueueButtonsMoveTheSelection() => OnWindow([], async form =>
    {
        var one = await AddAsync(form, "One");
        var two = await AddAsync(form, "Two");
        var three = await AddAsync(form, "Three");
        Select(form, three);

        // Positions count from 1 in the order of adding, so Three starts at 3. Up moves it to 2;
        // top moves it to 1, with the other two shifting down; bottom puts it back at 3.
        Click(form, "OnQueueUpClick");
        await Until(() => three.QueuePosition == 2);
        Click(form, "OnQueueTopClick");
        await Until(() => three.QueuePosition == 1 && one.QueuePosition == 2 && two.QueuePosition == 3);
        Click(form, "OnQueueBottomClick");
        await Until(() => three.QueuePosition == 3);
    });

    [Fact]
    public void RemoveKeepsTheDataAndRemoveWithDataDeletesIt() => OnWindow([], async form =>
    {
        var kept = await AddAsync(form, "Kept", seeded: true);
        var deleted = await AddAsync(form, "Deleted", seeded: true);

        // Nothing selected: nothing happens.
        Select(form);
        Click(form, "OnRemoveClick");
        Assert.Equal(2, Service(form).Items.Count);

        // A plain remove drops the torrent but leaves its folder; remove with data also deletes
        // the folder, and the store ends empty.
        Select(form, kept);
        Click(form, "OnRemoveClick");
        await Until(() => !Service(form).Items.Contains(kept));

        Select(form, deleted);
        Click(form, "OnRemoveWithDataClick");
        await Until(() => Service(form).Items.Count == 0 && !Directory.Exists(Path.Combine(Dir, "source", "Deleted")));
        Assert.True(File.Exists(Path.Combine(Dir, "source", "Kept", "file.txt")));
        Assert.Empty(TorrentStore.Load().Torrents);
    });

    [Fact]
    public void RecheckFindsAChangedFile() => OnWindow([], async form =>
    {
        var item = await AddAsync(form, "Checked", seeded: true);
        // Both texts are 15 characters long, so the file size stays the same and only the content
        // differs.
        File.WriteAllText(Path.Combine(Dir, "source", "Checked", "file.txt"), "changed data!!!");
        Select(form, item);

        Click(form, "OnRecheckClick");

        // Either Downloading or Stopped is accepted, as long as the torrent is no longer complete.
        await Until(() => item.State is TorrentState.Downloading or TorrentState.Stopped && !item.IsComplete);
    });

    [Fact]
    public void HideTakesTorrentsOutOfTheListAndBack() => OnWindow([], async form =>
    {
        var item = await AddAsync(form, "Hidden");
        Select(form, item);

        // Hide toggles the flag; after a refresh, the default view lists nothing.
        Click(form, "OnHideClick");
        Assert.True(item.Hidden);
        Call(form, "RefreshAll");
        Assert.Empty(List(form).Items);

        // The Hidden category shows it, and the same command brings it back.
        var sidebar = Field<TreeView>(form, "_sidebar");
        // The last child of the first top-level node is taken as the Hidden category. With it
        // selected the torrent is listed again, and the same handler unhides it.
        sidebar.SelectedNode = sidebar.Nodes[0].Nodes.Cast<TreeNode>().Last();
        Select(form, item);
        Click(form, "OnHideClick");
        Assert.False(item.Hidden);
    });

    [Fact]
    public void CopyMagnetPutsTheLinkOnTheClipboard() => OnWindow([], async form =>
    {
        var item = await AddAsync(form, "Linked");
        Select(form, item);

        Click(form, "OnCopyMagnetClick");

        // The link carries the info hash in btih form and the name as dn.
        Assert.Equal("magnet:?xt=urn:btih:" + item.InfoHash + "&dn=Linked", Clipboard.GetText());
    });

    [Fact]
    public void LabelMenuSetsTheLabelAndMoveToLabelFolderMovesTheData() => OnWindow([], async form =>
    {
        // Changed on the shared settings while the window runs, so the later move uses label
        // folders.
        Settings.UseLabelFolders = true;
        var item = await AddAsync(form, "Labelled", seeded: true, label: "Old");
        await AddAsync(form, "Other", label: "Music");
        Select(form, item);

        // The opening handler fills the label submenu: the no-label entry first, then Music ahead
        // of Old, although Old was added first, so index 1 is Music.
        Call(form, "OnTorrentMenuOpening", form, new System.ComponentModel.CancelEventArgs());
        var labels = Field<ToolStripMenuItem>(form, "_tmLabel").DropDownItems.Cast<ToolStripItem>().ToList();
        Assert.Equal(["Без метки", "Music", "Old"], labels.Take(3).Select(i => i.Text));
        labels[1].PerformClick();
        await Until(() => item.Label == "Music");

        // With label folders on, the data moves into a Music folder under the download folder.
        Click(form, "OnMoveToLabelClick");
        await Until(() => File.Exists(Path.Combine(Dir, "downloads", "Music", "Labelled", "file.txt")));
    });

    [Fact]
    public void TorrentMenuStaysClosedWithoutASelection() => OnWindow([], async form =>
    {
        await AddAsync(form, "Any");
        Select(form);
        var opening = new System.ComponentModel.CancelEventArgs();

        // With no selection the handler cancels the opening, so no torrent menu shows.
        Call(form, "OnTorrentMenuOpening", form, opening);

        Assert.True(opening.Cancel);
    });

    [Fact]
    public void HeaderMenuShowsAHiddenColumnAndTheWindowStateKeepsIt()
    {
        OnWindow([], async form =>
        {
            Select(form, await AddAsync(form, "Any"));
            var list = List(form);
            var menu = Field<ContextMenuStrip>(form, "_columnsMenu");
            var opening = new System.ComponentModel.CancelEventArgs();
            try
            {
                // The rows keep the torrent menu.
                Cursor.Position = list.PointToScreen(list.Items[0].Bounds.Location + new Size(5, 5));
                Call(form, "OnTorrentMenuOpening", form, opening);
                Assert.False(opening.Cancel || menu.Visible);

                // The same opening handler serves the whole list and decides by cursor position:
                // near the top-left corner, over the header, it cancels the torrent menu and shows
                // the column menu instead.
                Cursor.Position = list.PointToScreen(new Point(5, 5));
                Call(form, "OnTorrentMenuOpening", form, opening);
            }
            finally
            {
                // The cursor is put back even if a call throws, so later tests do not start over
                // the list.
                Cursor.Position = Point.Empty;
            }
            Assert.True(opening.Cancel && menu.Visible);
            var items = menu.Items.Cast<ToolStripMenuItem>().ToList();
            // The first column entry is greyed out; clicking the Трекер entry adds that column to
            // the list.
            Assert.False(items[0].Enabled);
            items.Single(i => i.Text == "Трекер").PerformClick();
            menu.Close();

            Assert.Contains(list.Columns.Cast<ColumnHeader>(), h => h.Text == "Трекер");
        });

        // Exit saved the column layout, with the new column stored as Tracker rather than its
        // shown title.
        Assert.Contains("Tracker", AppSettings.Load().Ui.Columns!);
    }

    [Fact]
    public void PropertiesAreAppliedToTheTorrent() => OnWindow([], async form =>
    {
        var item = await AddAsync(form, "Limited");
        Select(form, item);
        // The properties dialog is modal, so the answer is armed first. The test expects the first
        // numeric box in control order to hold the upload limit.
        Answer(dialog =>
        {
            All(dialog).OfType<NumericUpDown>().First().Value = 50;
            dialog.DialogResult = DialogResult.OK;
        });

        Click(form, "OnPropertiesClick");

        await Until(() => item.Record.MaxUploadKBps == 50);
    });

    [Fact]
    public void AddByLinkTakesAMagnetAndRefusesOtherText() => OnWindow([], async form =>
    {
        // The '+' in dn stands for a space, so the torrent is named From Link.
        const string magnet = "magnet:?xt=urn:btih:0123456789ABCDEF0123456789ABCDEF01234567&dn=From+Link";
        Answer(dialog =>
        {
            All(dialog).OfType<TextBox>().Single().Text = magnet;
            dialog.DialogResult = DialogResult.OK;
        });
        Click(form, "OnAddUrlClick");
        await Until(() => Service(form).Items.Any(i => i.Name == "From Link"));

        string? warning = null;
        // The warning box opens while the first dialog is still being answered, so a nested Answer
        // is armed for it. The warning text comes from the box's first non-empty label or, failing
        // that, its title.
        Answer(dialog =>
        {
            All(dialog).OfType<TextBox>().Single().Text = "no link";
            dialog.DialogResult = DialogResult.OK;
            Answer(box => { warning = All(box).OfType<Label>().FirstOrDefault(l => l.Text.Length > 0)?.Text ?? box.Text; box.Close(); });
        });
        Click(form, "OnAddUrlClick");
        await Until(() => warning != null);
        // Only the magnet torrent was added.
        Assert.Single(Service(form).Items);
    });

    [Fact]
    public void TorrentFileOnTheCommandLineIsAdded()
    {
        string torrentPath = AddEarlierTorrent("Argument");
        // The arguments reach the constructor as a command line would pass them.
        OnWindow([torrentPath], async form =>
        {
            await Until(() => Service(form).Items.Any(i => i.Name == "Argument"));
            // The service keeps its own copy of the .torrent.
            Assert.True(File.Exists(Path.Combine(AppPaths.TorrentFilesDirectory, Service(form).Items[0].Record.TorrentFile!)));
        });
    }

    [Fact]
    public void TraySpeedMenuSetsTheGlobalLimit() => OnWindow([], async form =>
    {
        var menu = Field<ToolStripMenuItem>(form, "_trayDownLimit");
        // The submenu is filled and checked when it opens; on these settings its first entry comes
        // up checked.
        Click(form, "OnTrayDownLimitOpening");
        Assert.True(((ToolStripMenuItem)menu.DropDownItems[0]).Checked);

        // One click must change the setting, the service's effective limit and the saved file.
        menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "100 КБ/с").PerformClick();

        await Until(() => Settings.MaxDownloadKBps == 100 && Service(form).EffectiveDownloadKBps == 100);
        Assert.Equal(100, AppSettings.Load().MaxDownloadKBps);
    });

    [Fact]
    public void CloseHidesToTrayAndTheTrayBringsTheWindowBack() => OnWindow([], async form =>
    {
        // With close-to-tray on, Close hides the window and shows the tray icon instead of
        // closing.
        Settings.CloseToTray = true;
        form.Close();
        await Until(() => !form.Visible);
        Assert.True(Field<NotifyIcon>(form, "_tray").Visible);

        Click(form, "OnTrayOpenClick");

        Assert.True(form.Visible);
        Assert.False(Field<NotifyIcon>(form, "_tray").Visible);
    });

    [Fact]
    public void DoubleClickFollowsTheSettingForDownloads() => OnWindow([], async form =>
    {
        // StartStop makes a double-click on a downloading torrent stop it.
        Settings.DoubleClickDownloading = DoubleClickAction.StartStop;
        var item = await AddAsync(form, "Clicked");
        Select(form, item);

        Click(form, "OnListDoubleClick");

        await Until(() => item.State == TorrentState.Stopped);
    });

    /// <summary>
    /// GetField on the runtime type finds only private fields declared on that type itself, not
    /// those of its base classes.
    /// </summary>
    private static T Private<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    [Fact]
    public void CreatedTorrentIsSavedBesideItsSourceAndSeeded() => OnWindow([], async form =>
    {
        string folder = Path.Combine(Dir, "source", "Made");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "a.txt"), "made by the form");
        // The creator opens without blocking, so Click returns and the form can be read from
        // _createTorrentForm at once.
        Click(form, "OnCreateTorrentClick");
        var creator = Field<Form>(form, "_createTorrentForm");

        // An empty source is refused before anything is asked.
        string? refused = null;
        // Create with an empty source shows a message box before any save dialog; keeping its
        // title proves that the box appeared.
        Answer(box => { refused = box.Text; box.Close(); });
        Private<Button>(creator, "_create").PerformClick();
        await Until(() => refused != null);

        Private<TextBox>(creator, "_source").Text = folder;
        Private<TextBox>(creator, "_trackers").Text = "http://tracker.test/announce";
        Private<TextBox>(creator, "_comment").Text = "made here";
        // The save dialog is accepted with the name it proposes, which puts Made.torrent beside
        // the Made folder in Dir/source.
        Answer(save => save.AcceptButton!.PerformClick());
        Private<Button>(creator, "_create").PerformClick();

        var item = default(TorrentItem);
        // The item is captured while waiting, because the created torrent is added and seeded from
        // its source.
        await Until(() => (item = Service(form).Items.FirstOrDefault(i => i.Name == "Made")) is { State: TorrentState.Seeding });
        var torrent = MonoTorrent.Torrent.Load(File.ReadAllBytes(Path.Combine(Dir, "source", "Made.torrent")));
        Assert.Equal("made here", torrent.Comment);
        Assert.Equal("http://tracker.test/announce", torrent.AnnounceUrls[0][0]);
        // The saved file, the comment and tracker typed in, and the hash the service uses must all
        // agree.
        Assert.Equal(item!.InfoHash, torrent.InfoHashes.V1OrV2.ToHex());
        Assert.Equal(["http://tracker.test/announce"], TorrentService.CurrentTrackers(item));
    });

    [Fact]
    public void CreatorStartsItsDialogsWhereTheLastSourceWasChosenAndTheLastTorrentSaved()
    {
        // Two sources under share and an empty output folder, so the remembered folders can be
        // told apart from the sources themselves.
        string share = Path.Combine(Dir, "share"), output = Path.Combine(Dir, "out");
        foreach (var name in new[] { "First", "Second" })
        {
            Directory.CreateDirectory(Path.Combine(share, name));
            File.WriteAllText(Path.Combine(share, name, "a.txt"), name);
        }
        Directory.CreateDirectory(output);
        // Opens the folder picker through the button labelled Папка…; each use needs an Answer
        // armed first.
        void ChooseFolder(Form creator) => All(creator).OfType<Button>().Single(b => b.Text == "Папка…").PerformClick();

        OnWindow([], async form =>
        {
            Click(form, "OnCreateTorrentClick");
            var creator = Field<Form>(form, "_createTorrentForm");
            Private<TextBox>(creator, "_source").Text = Path.Combine(share, "First");
            // With First already typed as the source, accepting the folder dialog as it opens
            // keeps First, since the save dialog then proposes First.torrent.
            Answer(folders => All(folders).OfType<Button>().Single(b => b.Text == "OK").PerformClick());
            ChooseFolder(creator);
            Answer(save =>
            {
                // The proposed name is replaced by a full path in out, so that folder becomes the
                // last save folder.
                All(save).OfType<ComboBox>().Single(c => c.Text == "First.torrent").Text = Path.Combine(output, "First.torrent");
                save.AcceptButton!.PerformClick();
            });
            Private<Button>(creator, "_create").PerformClick();
            await Until(() => Service(form).Items.Any(i => i.Name == "First"));
            creator.Close();

            Click(form, "OnCreateTorrentClick");
            creator = Field<Form>(form, "_createTorrentForm");
            // The second folder dialog, accepted unchanged, yields share: it opened in the parent
            // of the last source.
            Answer(folders => All(folders).OfType<Button>().Single(b => b.Text == "OK").PerformClick());
            ChooseFolder(creator);
            Assert.Equal(share, Private<TextBox>(creator, "_source").Text);
            Private<TextBox>(creator, "_source").Text = Path.Combine(share, "Second");
            // Accepting the save dialog unchanged must write into out, the folder remembered from
            // the first save.
            Answer(save => save.AcceptButton!.PerformClick());
            Private<Button>(creator, "_create").PerformClick();
            await Until(() => File.Exists(Path.Combine(output, "Second.torrent")));
            creator.Close();
        });

        // Kept for the next start: the last source chosen was the folder itself, from its parent.
        var ui = AppSettings.Load().Ui;
        // Dir is the parent of share, the last source chosen, and out is the last save folder.
        Assert.Equal([Dir, output], new[] { ui.CreateTorrentSourceFolder, ui.CreateTorrentSaveFolder });
    }

    [Fact]
    public void FoldersPageRefusesARelativeFolderAndSavesAFullOne() => OnWindow([], async form =>
    {
        // The settings dialog is modal; its Folders node is found by Name, and a bare relative
        // path is entered first.
        string? refused = null;
        string chosen = Path.Combine(Dir, "chosen");
        Answer(dialog =>
        {
            var tree = All(dialog).OfType<TreeView>().Single();
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Name == "Folders");
            var page = All(dialog).Single(c => c.GetType().Name == "FoldersPage");
            Private<CheckBox>(page, "_useDownload").Checked = true;
            Private<TextBox>(page, "_download").Text = "relative";
            // The refusal box comes from the first OK. This answer closes it, fills in a full path
            // padded with spaces, turns on label folders and presses OK again, which now goes
            // through.
            Answer(box =>
            {
                refused = box.Text;
                box.Close();
                Private<TextBox>(page, "_download").Text = " " + chosen + " ";
                Private<CheckBox>(page, "_labelFolders").Checked = true;
                Private<Button>(dialog, "_ok").PerformClick();
            });
            Private<Button>(dialog, "_ok").PerformClick();
        });

        Click(form, "OnSettingsClick");

        Assert.NotNull(refused);
        var saved = AppSettings.Load();
        Assert.True(saved.UseDownloadDirectory && saved.UseLabelFolders);
        // The spaces were trimmed, and the service resolves an empty label to the download folder
        // itself.
        Assert.Equal(chosen, saved.DownloadDirectory);
        Assert.Equal(chosen, Service(form).ResolveSavePath(""));
        // Present only because the body must be an async lambda.
        await Task.CompletedTask;
    });

    [Fact]
    public void UpdateCheckRefusesAnUnsignedManifest()
    {
        // An empty file beside the test binaries; it is opened later as the update's held file and
        // deleted in finally.
        string installed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "unins000.exe");
        string source = Path.Combine(Dir, "update");
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "latest.json"),
            """{"version":"99.0.0","file":"setup.exe","sha256":"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA","size":10}""");
        File.WriteAllText(installed, "");
        // Points the update check at a local folder that holds latest.json and nothing else, so no
        // signature can be found.
        Environment.SetEnvironmentVariable("STORRENT_UPDATE_URL", source);
        try
        {
            OnWindow([], async form =>
            {
                string? answer = null;
                // Mono's message box keeps its text in the private field msgbox_text.
                Answer(box => { answer = Private<string>(box, "msgbox_text"); box.Close(); });
                Click(form, "OnCheckUpdatesClick");
                // The check reads the manifest twice, 10 s apart, before it gives up.
                for (int i = 0; i < 300 && answer == null; i++)
                    await Task.Delay(100);
                Assert.StartsWith("Не удалось проверить обновления: описание обновления не прошло проверку подписи (нет подписи)", answer);

                // An update already downloaded is offered again by a manual check; skipping it
                // drops it, so nothing installs on exit.
                var update = Activator.CreateInstance(Type.GetType("sTorrent.Updates.UpdateInfo, sTorrent", true)!,
                    UpdateManifest.Parse(File.ReadAllBytes(Path.Combine(source, "latest.json"))))!;
                // An UpdateInfo built from the parsed manifest is given an open stream as its Hold
                // and set as the ready update.
                var hold = File.OpenRead(installed);
                update.GetType().GetProperty("Hold")!.SetValue(update, hold);
                Call(form, "SetReadyUpdate", update, false);
                // The manual check offers the ready update. Pressing _skip clears it, disposes the
                // held stream so CanRead turns false, and saves 99.0.0 as skipped.
                Answer(dialog => Private<Button>(dialog, "_skip").PerformClick());
                Click(form, "OnCheckUpdatesClick");
                await Until(() => Field<object?>(form, "_readyUpdate") == null);
                Assert.False(hold.CanRead);
                Assert.Equal("99.0.0", AppSettings.Load().SkippedUpdateVersion);
            });
        }
        finally
        {
            // Cleared so later tests do not read updates from this folder.
            Environment.SetEnvironmentVariable("STORRENT_UPDATE_URL", null);
            File.Delete(installed);
        }
    }

    [Fact]
    public void StatisticsWindowShowsTheServiceCounts() => OnWindow([], async form =>
    {
        await AddAsync(form, "Counted");
        var shown = new List<string>();
        Answer(dialog =>
        {
            // Read from the statistics dialog's private labels before it is closed.
            shown.Add(Private<Label>(dialog, "_torrentsAdded").Text);
            shown.Add(Private<Label>(dialog, "_launches").Text);
            dialog.Close();
        });

        Click(form, "OnStatisticsClick");

        Assert.Equal(["Добавлено торрентов: 1", "Запусков программы: 1"], shown);
    });

    [Fact]
    public void AutoLoadFolderAddsTorrentsAndSetsBrokenOnesAside()
    {
        string folder = Directory.CreateDirectory(Path.Combine(Dir, "watch")).FullName;
        // A valid torrent is moved into the watched folder beside a file that is not a torrent at
        // all.
        File.Move(AddEarlierTorrent("Dropped"), Path.Combine(folder, "Dropped.torrent"));
        File.WriteAllText(Path.Combine(folder, "broken.torrent"), "not a torrent");
        Settings.AutoLoadTorrents = true;
        Settings.AutoLoadDirectory = folder;

        OnWindow([], async form =>
        {
            // Each file is renamed once handled: .loaded for the added torrent, .invalid for the
            // broken one, which adds nothing.
            await Until(() => File.Exists(Path.Combine(folder, "Dropped.torrent.loaded")) && File.Exists(Path.Combine(folder, "broken.torrent.invalid")));
            Assert.Equal("Dropped", Assert.Single(Service(form).Items).Name);
        });
    }

    [Fact]
    public void MoveToMovesTheDataToTheChosenFolder() => OnWindow([], async form =>
    {
        var item = await AddAsync(form, "Moved", seeded: true);
        string target = Directory.CreateDirectory(Path.Combine(Dir, "elsewhere")).FullName;
        Select(form, item);
        Answer(dialog =>
        {
            // In Mono's folder dialog the tree view keeps its owning FolderBrowserDialog in
            // parentDialog; setting that dialog's SelectedPath and pressing its private okButton
            // finish the choice.
            var browser = Private<FolderBrowserDialog>(All(dialog).OfType<TreeView>().Single(), "parentDialog");
            browser.SelectedPath = target;
            Private<Button>(browser, "okButton").PerformClick();
        });

        Click(form, "OnMoveToClick");

        // The data folder moves into the target and the torrent's save path follows it.
        await Until(() => File.Exists(Path.Combine(target, "Moved", "file.txt")) && item.SavePath == target);
        Assert.False(Directory.Exists(Path.Combine(Dir, "source", "Moved")));
    });

    [Fact]
    public void SettingsOpenEveryPageAndSaveWhatTwoPagesChanged() => OnWindow([], async form =>
    {
        var nodes = new List<TreeNode>();
        var pages = new List<Control>();
        Answer(dialog =>
        {
            var tree = All(dialog).OfType<TreeView>().Single();
            // Every top-level node, each followed by its children, in tree order.
            nodes.AddRange(tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>().Prepend(n)));
            foreach (var node in nodes)
            {
                tree.SelectedNode = node;
                // Selecting a node swaps the single page that _host holds.
                pages.Add(Private<Panel>(dialog, "_host").Controls.Cast<Control>().Single());
            }
            Private<NumericUpDown>(pages.Single(p => p.GetType().Name == "QueuePage"), "_maxActive").Value = 7;
            Private<TextBox>(pages.Single(p => p.GetType().Name == "RunProgramPage"), "_onComplete").Text = "done.sh %N";
            Private<Button>(dialog, "_ok").PerformClick();
        });

        Click(form, "OnSettingsClick");

        // Each page class is named after its node's Name plus Page, thirteen in all.
        Assert.Equal(nodes.Select(n => n.Name + "Page"), pages.Select(p => p.GetType().Name));
        Assert.Equal(13, pages.Count);
        var saved = AppSettings.Load();
        Assert.Equal((7, "done.sh %N"), (saved.MaxActiveTorrents, saved.RunOnComplete));
        // OK also updates the settings object the window was given, not only the file.
        Assert.Equal(7, Settings.MaxActiveTorrents);
        await Task.CompletedTask;
    });
}
