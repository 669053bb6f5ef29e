/*
 * Checks the sTorrent.Core rules that need no window, each test calling the static classes
 * directly. The rules cover settings and their broken-file fallback, translation loading, version
 * ordering, update manifest and signature checks, the weekly scheduler, queue planning, seeding
 * goals, transfer caps and label paths. Tests that touch files go through AppPaths and the Dir
 * folder inherited from TestData. The translation test puts the source language back in a finally
 * block, so later tests see untranslated strings.
 */
using System.Text;
using sTorrent.Core;
using Xunit;

namespace sTorrent.Tests;

public class CoreRulesTests : TestData
{
    [Fact]
    public void SettingsAreSavedAndLoadedBack()
    {
        // Load, change, Save, then a fresh Load must give back every changed value, including a
        // label with a backslash and a nested Ui setting; an empty TakeFailures shows the round
        // trip recorded no read error.
        var settings = AppSettings.Load();
        settings.MaxActiveTorrents = 3;
        settings.Labels.Add("Movies\\Horror");
        settings.Ui.SortColumn = "Size";
        settings.Save();

        var loaded = AppSettings.Load();
        Assert.Equal(3, loaded.MaxActiveTorrents);
        Assert.Equal(["Movies\\Horror"], loaded.Labels);
        Assert.Equal("Size", loaded.Ui.SortColumn);
        Assert.Empty(JsonFile.TakeFailures());
    }

    [Fact]
    public void BrokenSettingsFileIsReportedAndKeptAside()
    {
        // Invalid JSON must not stop loading: defaults come back, and exactly one failure names
        // the file and points to a copy that still holds the broken text.
        File.WriteAllText(AppPaths.SettingsFile, "{ not json");

        var settings = AppSettings.Load();

        Assert.Equal(new AppSettings().MaxActiveTorrents, settings.MaxActiveTorrents);
        var failure = Assert.Single(JsonFile.TakeFailures());
        Assert.Equal(AppPaths.SettingsFile, failure.Path);
        Assert.Equal("{ not json", File.ReadAllText(failure.BrokenCopy!));
        // Taking the failures empties the list, so a second call returns nothing.
        Assert.Empty(JsonFile.TakeFailures());
    }

    [Fact]
    public void TranslationFileIsPickedUpThroughTr()
    {
        // The file name without .json becomes the language code, here xx; the content carries a
        // block comment and trailing commas, so the reader has to accept both.
        Directory.CreateDirectory(Path.Combine(AppPaths.DataDirectory, "lang"));
        File.WriteAllText(Path.Combine(AppPaths.DataDirectory, "lang", "xx.json"),
            """{ "language": "Test", /* comment */ "strings": { "Ошибка": "Error", "{0} из {1}": "{0} of {1}", }, }""");
        try
        {
            Assert.Contains(Tr.Available(), l => l.Code == "xx" && l.Name == "Test");
            // Keys are the Russian source strings: T swaps in the translation, F translates the
            // pattern before filling {0} and {1}, and a key the file lacks comes back unchanged.
            Tr.Load(Tr.Resolve("xx"));
            Assert.Equal("Error", Tr.T("Ошибка"));
            Assert.Equal("1 of 2", Tr.F("{0} из {1}", 1, 2));
            Assert.Equal("Нет перевода", Tr.T("Нет перевода"));
        }
        finally
        {
            // Tr is static, so without this reload the test language would stay loaded for later
            // tests; the check after the block confirms that T hands keys back again.
            Tr.Load(Translation.SourceLanguage);
        }
        Assert.Equal("Ошибка", Tr.T("Ошибка"));
    }

    [Fact]
    public void SemVerOrdersReleasesAfterPreReleases()
    {
        // 1.10.0 beating 1.9.9 means parts compare as numbers, not text; a release outranks its
        // own pre-release; a leading v and +build metadata are set aside and rc outranks beta; 1.2
        // equals 1.2.0 in comparison yet is not valid on its own.
        Assert.True(SemVer.IsNewer("1.10.0", "1.9.9"));
        Assert.True(SemVer.IsNewer("1.2.3", "1.2.3-beta"));
        Assert.True(SemVer.IsNewer("v1.2.3-rc", "1.2.3-beta+build7"));
        Assert.Equal(0, SemVer.Compare("1.2", "1.2.0"));
        Assert.False(SemVer.IsValid("1.2"));
    }

    /// <summary>
    /// Each row breaks one rule: unparsable JSON, a JSON null, a two-part version, a file name that
    /// climbs out with .., a hash far shorter than in the other rows, and a size of zero. All of
    /// them must end in InvalidDataException.
    /// </summary>
    [Theory]
    [InlineData("{ broken")]
    [InlineData("null")]
    [InlineData("""{"version":"1.2","file":"s.exe","sha256":"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA","size":1}""")]
    [InlineData("""{"version":"1.2.0","file":"..\\s.exe","sha256":"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA","size":1}""")]
    [InlineData("""{"version":"1.2.0","file":"s.exe","sha256":"AB","size":1}""")]
    [InlineData("""{"version":"1.2.0","file":"s.exe","sha256":"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA","size":0}""")]
    public void UpdateManifestRefusesBadDescriptions(string json) =>
        Assert.Throws<InvalidDataException>(() => UpdateManifest.Parse(Encoding.UTF8.GetBytes(json)));

    /// <summary>
    /// A three-part version, a plain file name, a full-length hash and a positive size parse, and
    /// Version reads back unchanged.
    /// </summary>
    [Fact]
    public void UpdateManifestAcceptsAGoodDescription() =>
        Assert.Equal("1.2.0", UpdateManifest.Parse(Encoding.UTF8.GetBytes(
            """{"version":"1.2.0","file":"setup-1.2.exe","sha256":"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA","size":5}""")).Version);

    /// <summary>
    /// Rows go from no signature, through a JSON array and an object without a signature field, to
    /// an unknown algorithm and an unknown key id. The last row names a known key and algorithm,
    /// but its short signature cannot verify over {}, and that too is reported as a damaged
    /// signature file.
    /// </summary>
    [Theory]
    [InlineData(null, "нет подписи")]
    [InlineData("[1]", "файл подписи повреждён")]
    [InlineData("""{"keyId":"2026-09","algorithm":"ECDSA-P256-SHA256"}""", "файл подписи повреждён")]
    [InlineData("""{"keyId":"2026-09","algorithm":"RSA","signature":"AA=="}""", "неизвестный алгоритм подписи «RSA»")]
    [InlineData("""{"keyId":"other","algorithm":"ECDSA-P256-SHA256","signature":"AA=="}""", "подписано неизвестным ключом «other»")]
    [InlineData("""{"keyId":"2026-09","algorithm":"ECDSA-P256-SHA256","signature":"AA=="}""", "файл подписи повреждён")]
    public void UpdateSignatureRefusesWhatItCannotTrust(string? signature, string reason)
    {
        var check = UpdateSignature.Verify("{}"u8, signature, UpdateKeys.Trusted);
        Assert.False(check.Ok);
        Assert.Equal(reason, check.Reason);
    }

    [Fact]
    public void SchedulerReadsTheCellOfTheHour()
    {
        var schedule = new char[Scheduler.Cells];
        for (int i = 0; i < schedule.Length; i++) schedule[i] = '0';
        schedule[Scheduler.CellIndex(DayOfWeek.Sunday, 23)] = '2';
        schedule[Scheduler.CellIndex(DayOfWeek.Monday, 0)] = '9';

        // Sunday 23:00 lands on 167, which is 6 × 24 + 23, so the week counts from Monday at 0.
        // The first time is read as Stop from the cell holding 2 and the second as Full from the
        // cell holding 9; an empty schedule gives Full at any time.
        Assert.Equal(167, Scheduler.CellIndex(DayOfWeek.Sunday, 23));
        Assert.Equal(ScheduleMode.Stop, Scheduler.ModeAt(new string(schedule), new DateTime(2026, 12, 13, 23, 30, 0)));
        Assert.Equal(ScheduleMode.Full, Scheduler.ModeAt(new string(schedule), new DateTime(2026, 12, 14, 0, 10, 0)));
        Assert.Equal(ScheduleMode.Full, Scheduler.ModeAt("", DateTime.Now));
    }

    [Fact]
    public void QueueKeepsToItsLimitsAndOrder()
    {
        // d1 to d3 are downloads at positions 0 to 2. s1 sets the fourth flag, forced the third,
        // unwanted has its second flag off, and frozen is forced but frozen.
        QueueEntry<string>[] entries =
        [
            new("d1", true, false, false, 0), new("d2", true, false, false, 1), new("d3", true, false, false, 2),
            new("s1", true, false, true, 3), new("forced", true, true, false, 9), new("unwanted", false, false, false, 4),
            new("frozen", true, true, false, 5, Frozen: true),
        ];
        // With limits 3 and 2, d1, d2 and s1 run while d3 waits, forced runs on top, and unwanted
        // and frozen never run. Read against these results, the first limit caps all active
        // torrents and the second the downloads among them.
        var run = QueuePlanner.PlanRunning(entries, new QueueLimits(3, 2, false), TransferMode.Normal);
        Assert.Equal(["d1", "d2", "forced", "s1"], run.OrderBy(x => x));

        // With one slot, no download slots and the third flag on, s1 takes the slot ahead of every
        // download.
        var seedsFirst = QueuePlanner.PlanRunning(entries, new QueueLimits(1, 0, true), TransferMode.Normal);
        Assert.Equal(["forced", "s1"], seedsFirst.OrderBy(x => x));

        // Seed-only mode runs s1 even with both limits at zero, and Stopped runs nothing, not even
        // the forced entry.
        Assert.Equal(["s1"], QueuePlanner.PlanRunning(entries, new QueueLimits(0, 0, false), TransferMode.SeedOnly).Where(x => x != "forced"));
        Assert.Empty(QueuePlanner.PlanRunning(entries, new QueueLimits(0, 0, false), TransferMode.Stopped));

        // A paused entry keeps its slot: with one slot, p is planned and d, next in order, is not.
        QueueEntry<string>[] paused = [new("p", true, false, false, 0, Paused: true), new("d", true, false, false, 1)];
        Assert.Equal(["p"], QueuePlanner.PlanRunning(paused, new QueueLimits(1, 0, false), TransferMode.Normal));
    }

    [Fact]
    public void SeedGoalNeedsEveryConditionSet()
    {
        // 1.5 meets a goal of 150 when no time goal is set; 5 minutes misses a 10-minute goal
        // although the ratio is met; 10 minutes alone meets it; with both goals at zero, nothing
        // is ever reached.
        Assert.True(QueuePlanner.SeedGoalReached(1.5, TimeSpan.Zero, 150, 0));
        Assert.False(QueuePlanner.SeedGoalReached(1.5, TimeSpan.FromMinutes(5), 150, 10));
        Assert.True(QueuePlanner.SeedGoalReached(0, TimeSpan.FromMinutes(10), 0, 10));
        Assert.False(QueuePlanner.SeedGoalReached(99, TimeSpan.FromDays(1), 0, 0));
    }

    [Fact]
    public void TransferCapCountsTheChosenDirectionOverThePeriod()
    {
        var now = new DateTime(2026, 12, 13);
        var history = new TransferHistory();
        // Today has 600 MiB down and 100 MiB up; two days back has 500 MiB down.
        history.Add(now, 600L << 20, 100L << 20);
        history.Add(now.AddDays(-2), 500L << 20, 0);
        var s = new AppSettings { TransferCapEnabled = true, TransferCapAmount = 1, TransferCapUnit = TransferCapUnit.GB, TransferCapPeriodDays = 3, TransferCapType = TransferCapType.Download };

        // Over three days the downloads add up to 1100 MiB, above 1 GB. A two-day period leaves
        // out the older day, so 600 MiB stays under.
        Assert.True(history.CapExceeded(s, now));
        s.TransferCapPeriodDays = 2;
        Assert.False(history.CapExceeded(s, now));
        s.TransferCapType = TransferCapType.Both;
        s.TransferCapUnit = TransferCapUnit.MB;
        s.TransferCapAmount = 700;
        // Counting both directions, 600 plus 100 MiB reaches a 700 MB cap; switching the cap off
        // clears it whatever the totals are.
        Assert.True(history.CapExceeded(s, now));
        s.TransferCapEnabled = false;
        Assert.False(history.CapExceeded(s, now));

        history.Save();
        // Save and Load keep both days.
        Assert.Equal(2, TransferHistory.Load().Days.Count);
    }

    [Fact]
    public void LabelPathRules()
    {
        // Segments are trimmed, empty ones from doubled or trailing separators are dropped, and
        // blank input gives an empty label.
        Assert.Equal("Movies\\Horror", LabelPath.Normalize(" Movies \\\\ Horror\\ "));
        Assert.Equal("", LabelPath.Normalize("  "));
        // Ancestors lists each prefix shortest first, ending with the label itself. IsSameOrChild
        // ignores case but matches whole segments, so MoviesOld is not under Movies.
        Assert.Equal(["Movies", "Movies\\Horror"], LabelPath.Ancestors("Movies\\Horror"));
        Assert.True(LabelPath.IsSameOrChild("movies\\Horror", "Movies"));
        Assert.False(LabelPath.IsSameOrChild("MoviesOld", "Movies"));
        // Resolve places the label's segments under the base with the platform separator, and a
        // null label leaves the base as it is. PathEquals ignores case and a trailing separator,
        // and an empty path does not match a real one.
        Assert.Equal(Path.Combine("/d", "Movies", "Horror"), LabelPath.Resolve("/d", "Movies\\Horror"));
        Assert.Equal("/d", LabelPath.Resolve("/d", null));
        Assert.True(LabelPath.PathEquals("/d/x/", "/d/X"));
        Assert.False(LabelPath.PathEquals("", "/d/x"));
        // An existing folder has no problem; a file where a folder is expected is reported.
        Assert.Null(LabelPath.FindFolderProblem(Dir));
        File.WriteAllText(Path.Combine(Dir, "file"), "");
        Assert.NotNull(LabelPath.FindFolderProblem(Path.Combine(Dir, "file")));
    }
}
