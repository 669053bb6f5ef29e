/*
 * Exercises TorrentService end to end on a throw-away data folder, along with the static helpers
 * TorrentFiles, TorrentLayout and PeerDisplay. The constructor adjusts the settings, and
 * StartAsync starts the service and keeps it in a field so Dispose can shut it down.
 * MakeTorrentAsync builds real torrents from freshly written files, and SeedAsync adds one over
 * those files and waits for it to seed. Until polls, because the service changes state in the
 * background. Restart tests call DisposeAsync and then StartAsync on the same data folder.
 */
using System.Text;
using MonoTorrent.BEncoding;
using MonoTorrent.Client;
using sTorrent.Core;
using Xunit;

namespace sTorrent.Tests;

/// <summary>TorrentService as the program starts it, on a throw-away data folder.</summary>
public class ServiceTests : TestData
{
    private TorrentService? _service;
    private readonly AppSettings _settings;

    public ServiceTests()
    {
        // Runs after the TestData constructor has redirected AppPaths, so settings come from the
        // throw-away data folder.
        _settings = AppSettings.Load();
        _settings.UseDownloadDirectory = true;
        _settings.DownloadDirectory = Path.Combine(Dir, "downloads");
        _settings.EnableScrape = false;
    }

    public override void Dispose()
    {
        // The null check covers tests that never start a service. After a restart, only the most
        // recent instance is disposed here, because StartAsync overwrites the field.
        _service?.DisposeAsync().AsTask().Wait();
        base.Dispose();
    }

    private async Task<TorrentService> StartAsync() => _service = await TorrentService.StartAsync(_settings);

    private static async Task Until(Func<bool> condition)
    {
        // At most 200 polls 50 ms apart, so about 10 seconds. The final assert fails the test if
        // the condition still does not hold.
        for (int i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>A folder of two files and a .torrent made from it by TorrentMaker.</summary>
    private async Task<(string Folder, string TorrentPath)> MakeTorrentAsync(string name)
    {
        string folder = Path.Combine(Dir, "source", name);
        Directory.CreateDirectory(folder);
        // Bytes cycle 0..255 across 70000 bytes. With 16384-byte pieces the data spans 5 pieces (4
        // × 16384 = 65536, leaving 4464 plus b.txt), so one damaged byte affects only one piece.
        File.WriteAllBytes(Path.Combine(folder, "a.bin"), Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray());
        File.WriteAllText(Path.Combine(folder, "b.txt"), "второй файл " + name);
        byte[] bytes = await TorrentMaker.CreateAsync(
            new NewTorrentOptions { SourcePath = folder, Trackers = "http://tracker.test/announce", PieceLength = 16384 }, "tests");
        string torrentPath = Path.Combine(Dir, name + ".torrent");
        File.WriteAllBytes(torrentPath, bytes);
        return (folder, torrentPath);
    }

    private async Task<TorrentItem> SeedAsync(string name)
    {
        var (folder, torrentPath) = await MakeTorrentAsync(name);
        // SavePath points at the source folder, so the new item seeds the files just written.
        var item = await _service!.AddTorrentFileAsync(torrentPath,
            new AddTorrentOptions { SavePath = TorrentMaker.SeedSavePath(folder), DataVerified = true, Label = "Seeds" });
        await Until(() => item.State == TorrentState.Seeding);
        return item;
    }

    [Fact]
    public async Task MagnetLinkWaitsForMetadataAndIsNotAddedTwice()
    {
        await StartAsync();
        const string magnet = "magnet:?xt=urn:btih:0123456789ABCDEF0123456789ABCDEF01234567&dn=Magnet%20Name&tr=http%3A%2F%2Ft.test%2Fannounce";

        var item = await _service!.AddMagnetAsync(magnet, new AddTorrentOptions());

        Assert.Equal("Magnet Name", item.Name);
        Assert.Equal("0123456789ABCDEF0123456789ABCDEF01234567", item.InfoHash);
        // A bare magnet has no file list, so the item stays in the Metadata state with no peers to
        // supply it.
        await Until(() => item.State == TorrentState.Metadata);
        Assert.False(item.HasMetadata);
        // Adding the same info hash again must throw rather than create a second item.
        await Assert.ThrowsAsync<DuplicateTorrentException>(() => _service.AddMagnetAsync(magnet, new AddTorrentOptions()));
    }

    [Fact]
    public async Task RecheckThatFindsDamageForgetsCompletionAcrossARestart()
    {
        await StartAsync();
        var item = await SeedAsync("Changed");
        await _service!.StopAsync(item);
        Assert.NotNull(item.Record.CompletedOn);
        // OpenWrite does not truncate. It overwrites byte 0 of a.bin, which was 0, with 0xFF, so
        // the first piece no longer matches its hash.
        using (var stream = File.OpenWrite(Path.Combine(Dir, "source", "Changed", "a.bin")))
            stream.WriteByte(0xFF);

        await _service.RecheckAsync(item);

        Assert.Equal(TorrentState.Stopped, item.State);
        Assert.True(item.Progress < 100);
        Assert.Null(item.Record.CompletedOn);
        // Restarting on the same data folder checks that the lost completion was saved, not just
        // held in memory.
        await _service.DisposeAsync();
        await StartAsync();
        var restored = _service.Items.Single();
        Assert.Null(restored.Record.CompletedOn);
        Assert.True(restored.Progress < 100);
    }

    [Fact]
    public async Task RestartRestoresTorrentsWithLabelsAndQueueOrder()
    {
        await StartAsync();
        var first = await SeedAsync("First");
        var (_, secondPath) = await MakeTorrentAsync("Second");
        // Start = false keeps the torrent stopped, so its state and queue position can be checked
        // immediately.
        var second = await _service!.AddTorrentFileAsync(secondPath, new AddTorrentOptions { Label = "Movies\\Horror", Start = false });
        Assert.Equal(TorrentState.Stopped, second.State);
        await _service.MoveInQueueAsync([second], QueueMove.Top);
        Assert.Equal(["Second", "First"], _service.Items.OrderBy(i => i.Record.QueueIndex).Select(i => i.Name));
        await _service.DisposeAsync();

        await StartAsync();

        Assert.Equal(["Second", "First"], _service.Items.OrderBy(i => i.Record.QueueIndex).Select(i => i.Name));
        Assert.Equal("Movies\\Horror", _service.Items.Single(i => i.Name == "Second").Label);
        Assert.Contains("Movies\\Horror", _service.AllLabels());
        // The seeding torrent must resume after the restart; only the stopped one stays stopped.
        await Until(() => _service.Items.Single(i => i.Name == "First").State == TorrentState.Seeding);
    }

    [Fact]
    public async Task CompletedTorrentRunsTheCompletionCommand()
    {
        // An empty command runs nothing, so nothing fails to start.
        _settings.RunOnComplete = "  ";
        await StartAsync();
        var completed = new List<TorrentItem>();
        // Subscribed before SeedAsync so the completion event raised while seeding starts is not
        // missed.
        _service!.TorrentCompleted += completed.Add;
        await SeedAsync("Quiet");
        await Until(() => completed.Count == 1);
        // This log message prefix would show that the blank command was treated as a program to
        // run.
        Assert.DoesNotContain(Log.Snapshot(), e => e.Message.StartsWith("Не удалось запустить"));

        string output = Path.Combine(Dir, "out.txt");
        // Each placeholder is written between pipes. The expected line shows %F expanding to empty
        // and the unknown %X left as written. Requires /bin/sh, so this step needs a Unix-like
        // system.
        _settings.RunOnComplete = "/bin/sh -c \"echo '%F|%D|%N|%S|%L|%T|%M|%I|%X' > " + output + "\"";
        var item = await SeedAsync("Done");

        // Waits for echo's trailing newline so the file is read only after the shell has finished
        // writing it.
        await Until(() => File.Exists(output) && File.ReadAllText(output).EndsWith("\n"));
        Assert.Equal($"|{Path.Combine(Dir, "source", "Done")}|Done|137|Seeds|http://tracker.test/announce|Раздача|{item.InfoHash}|%X",
            File.ReadAllText(output).Trim());
    }

    [Fact]
    public async Task QueueRunsNoMoreThanMaxActiveTorrents()
    {
        // With one slot, the second added torrent must wait in the queue.
        _settings.MaxActiveTorrents = 1;
        await StartAsync();
        var (_, onePath) = await MakeTorrentAsync("One");
        var (_, twoPath) = await MakeTorrentAsync("Two");
        var one = await _service!.AddTorrentFileAsync(onePath, new AddTorrentOptions());
        var two = await _service.AddTorrentFileAsync(twoPath, new AddTorrentOptions());

        // The program's timer enforces the queue every second; hashing torrents wait for the next pass.
        for (int i = 0; i < 100 && !(one.State == TorrentState.Downloading && two.State == TorrentState.Stopped); i++)
        {
            // Calls the queue pass directly instead of waiting for the timer. The loop allows up
            // to 100 passes of about 50 ms each.
            await _service.EnforceQueueAsync();
            await Task.Delay(50);
        }

        Assert.Equal(TorrentState.Downloading, one.State);
        Assert.Equal(TorrentState.Stopped, two.State);
        Assert.True(two.IsQueued);
        // A paused torrent stays paused and keeps its slot.
        await _service.PauseAsync(one);
        await _service.EnforceQueueAsync();
        Assert.Equal(TorrentState.Paused, one.State);
        Assert.Equal(TorrentState.Stopped, two.State);
        // Stopping the running torrent frees the slot. No direct queue pass follows, so the
        // service's own timer must start the waiting one.
        await _service.StopAsync(one);
        await Until(() => two.State == TorrentState.Downloading);
    }

    [Fact]
    public async Task TorrentFilesDropsACreationDateWrittenAsText()
    {
        var (_, torrentPath) = await MakeTorrentAsync("Dated");
        var root = BEncodedValue.Decode<BEncodedDictionary>(File.ReadAllBytes(torrentPath));
        // A text value where a number is expected makes MonoTorrent's loader throw, as the next
        // line proves.
        root["creation date"] = (BEncodedString)"yesterday";
        byte[] broken = root.Encode();
        Assert.ThrowsAny<Exception>(() => MonoTorrent.Torrent.Load(broken));

        // Returns the parsed torrent along with re-encoded bytes that no longer contain the bad
        // key.
        var torrent = TorrentFiles.Load(broken, out byte[] clean);

        Assert.Equal("Dated", torrent.Name);
        Assert.False(BEncodedValue.Decode<BEncodedDictionary>(clean).ContainsKey("creation date"));
        // A bencoded list at the root instead of a dictionary is rejected with
        // InvalidDataException.
        Assert.Throws<InvalidDataException>(() => TorrentFiles.Load(Encoding.ASCII.GetBytes("li1ee"), out _));
    }

    [Fact]
    public void TorrentLayoutAsksAFolderOnlyForASingleFileList()
    {
        // Wraps a bencoded info dictionary in the root dictionary a .torrent file has.
        static byte[] Torrent(string info) => Encoding.ASCII.GetBytes("d4:info" + info + "e");

        // Exactly one entry in a files list yields the name, with the slash replaced. Two entries,
        // a single-file torrent or non-bencoded input all yield null.
        Assert.Equal("Sh_w", TorrentLayout.OwnFolderName(Torrent("d5:filesld6:lengthi1e4:pathl1:aeee4:name4:Sh/we")));
        Assert.Null(TorrentLayout.OwnFolderName(Torrent("d5:filesld6:lengthi1e4:pathl1:aeed6:lengthi1e4:pathl1:beee4:name4:Showe")));
        Assert.Null(TorrentLayout.OwnFolderName(Torrent("d6:lengthi1e4:name4:Showe")));
        Assert.Null(TorrentLayout.OwnFolderName(Encoding.ASCII.GetBytes("not bencoding")));
        // A name made only of dots and spaces becomes an underscore.
        Assert.Equal("_", TorrentLayout.SafeFolderName(". ."));
    }

    [Fact]
    public void PeerDisplayNamesClientsAndMasksKeys()
    {
        // Dash-style peer ids map their two letters to a client name and their digits to a
        // version; an unknown code falls back to the letters themselves.
        Assert.Equal("qBittorrent 4.6.5", PeerDisplay.ClientName(Encoding.ASCII.GetBytes("-qB4650-abcdefghijkl"), ""));
        Assert.Equal("BitTorrent 7.4.3", PeerDisplay.ClientName(Encoding.ASCII.GetBytes("M7-4-3--abcdefghijkl"), ""));
        Assert.Equal("ZZ", PeerDisplay.ClientName(Encoding.ASCII.GetBytes("-ZZ!!!!-abcdefghijkl"), ""));
        // The passkey value is masked while other query parameters are kept, and a 32-hex path
        // segment is masked as a whole.
        Assert.Equal("http://t/announce?passkey=•••&x=1", PeerDisplay.MaskTracker("http://t/announce?passkey=abc&x=1"));
        Assert.Equal("http://t/•••/announce", PeerDisplay.MaskTracker("http://t/0123456789abcdef0123456789abcdef/announce"));
    }
}
