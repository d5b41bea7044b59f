/*
 * Runs each read job of ResticProc against one TwoSnapshots fixture, built once for the class, and
 * checks the parsed models against the files that the fixture backed up: a.txt and sub/b.txt, plus
 * c.txt in the second snapshot only. The tests change no repository data, so they can share it;
 * restores write into fresh folders under repo.Folder, which Dispose deletes. The last two tests
 * of the class run jobs through a new RecordingProc and compare the argument lists that restic
 * received. LocalTimeTests sits in its own non-parallel collection because it changes the
 * process-wide TZ variable, and the restic processes it starts inherit that variable.
 */
using System.IO.Compression;
using System.Text;
using ResticCommon.Commands;
using ResticCommon.Models;
using Xunit;

namespace ResticRunner.Tests;

/// <summary>
/// The jobs that read a repository, on one repository with two snapshots.
/// </summary>
public class ReadJobTests(TwoSnapshots repo) : IClassFixture<TwoSnapshots>
{
    // The data folder's path, as restic stores it in a snapshot.
    private string D => repo.Data;

    [Fact]
    public async Task Init_ReturnsRepositoryIdAndKeyId()
    {
        Assert.Matches("^[0-9a-f]{10}$", repo.InitResult.ResticRepoId);
        // Init made exactly one key, so key list must hold a single entry whose id is the KeyId
        // that Init reported.
        var keys = await repo.Proc.KeyList(repo.Config, new ResticKeyList()).ToListAsync();
        Assert.Equal(repo.InitResult.KeyId, Assert.Single(keys).Id);
    }

    [Fact]
    public async Task Snapshots_GivesEachSnapshot()
    {
        var snapshots = await repo.Proc.Snapshots(repo.Config, new ResticSnapshots()).ToListAsync();

        // Snapshots come oldest first: First was backed up on host-a before Second on host-b.
        Assert.Equal([repo.First, repo.Second], snapshots.Select(s => s.Id));
        Assert.Equal(["host-a", "host-b"], snapshots.Select(s => s.Hostname));
        // Each backup named only the data folder, so each snapshot's Paths is exactly that folder.
        Assert.All(snapshots, s => Assert.Equal([repo.Data], s.Paths));
        // The fixture is built during this run, so a correctly parsed time falls within the last
        // five minutes.
        Assert.All(snapshots, s => Assert.InRange(s.Time, DateTimeOffset.Now.AddMinutes(-5), DateTimeOffset.Now));
        // ShortId is the first eight characters of the full id.
        Assert.Equal(repo.Second[..8], snapshots[1].ShortId);
    }

    [Fact]
    public async Task Ls_GivesTheSnapshotThenItsNodes()
    {
        // With the snapshot id followed by D/sub, the output starts with one SnapshotModel, and
        // the remaining items are sub itself and what lies under it.
        var items = await repo.Proc.Ls(repo.Config, new ResticLs { Paths = [repo.First, D + "/sub"] }).ToListAsync();

        Assert.Equal(repo.First, Assert.IsType<SnapshotModel>(items[0]).Id);
        var nodes = items.Skip(1).Cast<NodeModel>().ToList();
        Assert.Equal([D + "/sub", D + "/sub/b.txt"], nodes.Select(n => n.Path));
        // b.txt holds "world!", which is 6 bytes.
        Assert.Equal(("b.txt", "file", 6L), (nodes[1].Name, nodes[1].Type, nodes[1].Size));
    }

    [Fact]
    public async Task ListAsync_ListsAFolderOrTheWholeTree()
    {
        // Path lists D and its direct children only. Recursive lists the whole tree, which also
        // holds D's parent folders, so only the last five nodes of the tree are compared.
        var folder = await repo.Proc.ListAsync(repo.Config, new ResticLs { Snapshot = repo.Second, Path = D }).ToListAsync();
        var tree = await repo.Proc.ListAsync(repo.Config, new ResticLs { Snapshot = repo.Second, Recursive = true }).ToListAsync();

        Assert.IsType<SnapshotModel>(folder[0]);
        Assert.Equal([D, D + "/a.txt", D + "/c.txt", D + "/sub"], folder.OfType<NodeModel>().Select(n => n.Path));
        Assert.Equal([D, D + "/a.txt", D + "/c.txt", D + "/sub", D + "/sub/b.txt"], tree.OfType<NodeModel>().Select(n => n.Path).TakeLast(5));
        // restic names a folder's type "dir".
        Assert.Equal("dir", tree.OfType<NodeModel>().Single(n => n.Path == D).Type);
    }

    [Fact]
    public async Task FindAsync_GivesEachMatchWithItsSnapshot()
    {
        var found = await repo.Proc.FindAsync(repo.Config, new ResticFind { Pattern = ["a.txt"] }).ToListAsync();

        // Matches come newest snapshot first, each carrying the eight-character short id of its
        // snapshot.
        Assert.Equal([repo.Second[..8], repo.First[..8]], found.Select(f => f.ShortSnapshotId));
        Assert.All(found, f => Assert.Equal(D + "/a.txt", f.Path));
        // a.txt held "changed" (7 bytes) in Second and "hello" (5 bytes) in First.
        Assert.Equal([7L, 5L], found.Select(f => f.Size));
        Assert.All(found, f => Assert.InRange(f.SnapshotDate, DateTimeOffset.Now.AddMinutes(-5), DateTimeOffset.Now));
    }

    [Fact]
    public async Task Find_GivesResticsJsonItems()
    {
        var found = await repo.Proc.Find(repo.Config, new ResticFind { Pattern = ["b.txt", "c.txt"] }).ToListAsync();

        // Second holds both c.txt and sub/b.txt, so it has 2 hits; First has no c.txt, so it has
        // 1.
        var latest = found.Single(f => f.Snapshot == repo.Second);
        Assert.Equal(2, latest.Hits);
        // Order() is used because the order of matches within one snapshot is not compared.
        Assert.Equal([D + "/c.txt", D + "/sub/b.txt"], latest.Matches.Select(m => m.Path).Order());
        Assert.Equal(1, found.Single(f => f.Snapshot == repo.First).Hits);
    }

    [Fact]
    public async Task Diff_GivesChangesAndStatistics()
    {
        var diff = await repo.Proc.Diff(repo.Config, new ResticDiff { Snapshot1 = repo.First, Snapshot2 = repo.Second }).ToListAsync();
        // Both methods are run on the same pair of snapshots, through their own property names, so
        // the loop applies the same checks to each.
        var diffAsync = await repo.Proc.DiffAsync(repo.Config, new ResticDiff { SourceSnapshot = repo.First, TargetSnapshot = repo.Second }).ToListAsync();

        foreach (var messages in new[] { diff, diffAsync })
        {
            var changes = messages.OfType<DiffChangeModel>().ToDictionary(c => c.Path, c => c.Modifier);
            // a.txt changed content between the snapshots (M), and c.txt was added in Second (+).
            Assert.Equal("M", changes[D + "/a.txt"]);
            Assert.Equal("+", changes[D + "/c.txt"]);
            // The statistics arrive as the last message, after every change.
            var statistics = Assert.IsType<DiffStatisticsModel>(messages.Last());
            Assert.Equal(1, statistics.ChangedFiles);
            // Added counts by kind; c.txt is the one added file.
            Assert.Equal(1, statistics.Added["files"]);
        }
    }

    [Fact]
    public async Task Restore_WritesTheSnapshotsFiles()
    {
        // A new folder for each run, inside the fixture's folder, so Dispose removes it.
        string target = Path.Combine(repo.Folder, "restore-" + Guid.NewGuid());
        var messages = await repo.Proc.Restore(repo.Config, new ResticRestore { Snapshot = repo.First, TargetToIncludePath = target }).ToListAsync();

        // restic recreates the absolute path under the target. Path.Combine(target, D) would
        // return D itself, because D is rooted, so the two strings are joined instead.
        Assert.Equal("hello", File.ReadAllText(Path.Combine(target + D, "a.txt")));
        Assert.Equal("world!", File.ReadAllText(Path.Combine(target + D, "sub", "b.txt")));
        var summary = messages.Single(m => m.MessageType == RestoreMessageModel.MessageTypes.summary);
        // First holds a.txt (5 bytes) and b.txt (6 bytes): 11 bytes in total, all of them
        // restored.
        Assert.Equal((11L, 11L), (summary.TotalBytes, summary.BytesRestored));
    }

    [Fact]
    public async Task RestoreAsync_WritesTheSnapshotsFilesAndYieldsEachCount()
    {
        string target = Path.Combine(repo.Folder, "restore-" + Guid.NewGuid());
        var messages = await repo.Proc.RestoreAsync(repo.Config, new ResticRestore { Snapshot = repo.Second, Target = target, Exclude = ["sub"] }).ToListAsync();

        // Second's a.txt holds "changed", and excluding sub drops sub and b.txt.
        Assert.Equal("changed", File.ReadAllText(Path.Combine(target + D, "a.txt")));
        Assert.False(Directory.Exists(Path.Combine(target + D, "sub")));
        // Without sub, Second holds a.txt (7 bytes) and c.txt (3 bytes): 10 bytes.
        Assert.Contains(messages, m => m.BytesRestored == 10);
        Assert.Contains(messages, m => m.TotalBytes == 10);

        // Local: restore into the folder of that file.
        string local = Path.Combine(repo.Folder, "restore-" + Guid.NewGuid());
        await repo.Proc.RestoreAsync(repo.Config, new ResticRestore { Snapshot = repo.First, Local = new FileInfo(Path.Combine(local, "restore.log")) }).ToListAsync();
        // First's a.txt, from before it changed.
        Assert.Equal("hello", File.ReadAllText(Path.Combine(local + D, "a.txt")));
    }

    [Fact]
    public async Task Dump_HandsAFileOrAnArchiveToTheCallback()
    {
        // Repository.DumpAsync copies the stream that the callback receives into a byte array.
        Task<byte[]> Dump(ResticDumpFormat format, string file) =>
            repo.DumpAsync(new ResticDump { Snapshot = repo.First, File = file, Format = format });

        Assert.Equal("hello", Encoding.UTF8.GetString(await Dump(ResticDumpFormat.Raw, D + "/a.txt")));

        // Tar and zip entry names leave out the leading '/' of the absolute path, hence [1..].
        Assert.Contains((D + "/sub/b.txt")[1..], Repository.TarEntryNames(await Dump(ResticDumpFormat.Tar, D + "/sub")));

        using var zip = new ZipArchive(new MemoryStream(await Dump(ResticDumpFormat.Zip, D)));
        Assert.Contains(zip.Entries, e => e.FullName == (D + "/a.txt")[1..]);
    }

    [Fact]
    public async Task Stats_GivesResticsCounts()
    {
        var raw = await repo.Proc.StatsOnRawData(repo.Config, new ResticStats());
        var restoreSize = await repo.Proc.StatsOnRestoreSize(repo.Config, new ResticStats());
        var byContent = await repo.Proc.StatsOnFilesByContent(repo.Config, new ResticStats { Snapshot = repo.First });

        // Raw data covers the whole repository, so both snapshots count.
        Assert.Equal(2, raw.SnapshotsCount);
        Assert.True(raw.TotalBlobCount > 0 && raw.TotalSize > 0);
        // The latest snapshot: three files of 7, 3 and 6 bytes.
        Assert.Equal((1, 16L), (restoreSize.SnapshotsCount, restoreSize.TotalSize));
        // By content, First's files are 5 + 6 = 11 bytes.
        Assert.Equal((1, 11L), (byContent.SnapshotsCount, byContent.TotalSize));
    }

    [Fact]
    public async Task Check_GivesTheSummary()
    {
        var check = await repo.Proc.Check(repo.Config, new ResticCheck()).ToListAsync();
        var checkAsync = await repo.Proc.CheckAsync(repo.Config, new ResticCheck()).ToListAsync();

        // Each method yields exactly one message, a summary that reports no errors.
        Assert.Equal(0, Assert.IsType<CheckSummaryModel>(Assert.Single(check)).NumErrors);
        Assert.Equal(0, Assert.IsType<CheckSummaryModel>(Assert.Single(checkAsync)).NumErrors);
    }

    [Fact]
    public async Task AddCommon_SendsCacheLockHostAndTagFlags()
    {
        // plain sends --no-cache and --no-lock; locking sends neither and adds --retry-lock=30s.
        var plain = new RecordingProc(useCache: false, useLock: false);
        var locking = new RecordingProc(useCache: true, useLock: true);

        var onHosts = await plain.Snapshots(repo.Config, new ResticSnapshots { Hosts = ["host-a", "host-c"] }).ToListAsync();
        var onTags = await locking.Snapshots(repo.Config, new ResticSnapshots { Tags = ["x", "y"] }).ToListAsync();

        // Each host becomes its own --host flag and any of them matches: host-c has no snapshot,
        // so only First from host-a remains.
        Assert.Equal([repo.First], onHosts.Select(s => s.Id));
        // Tags are joined into one --tag x,y, which restic reads as needing both tags; no snapshot
        // has tags, so none match.
        Assert.Empty(onTags);
        Assert.Equal(["snapshots", "--no-cache", "--no-lock", "--json", "--host", "host-a", "--host", "host-c"], plain.Arguments.Single());
        Assert.Equal(["snapshots", "--retry-lock=30s", "--json", "--tag", "x,y"], locking.Arguments.Single());
    }

    [Fact]
    public async Task Check_SendsTheReadDataOptionsResticTakes()
    {
        var proc = new RecordingProc();

        await proc.Check(repo.Config, new ResticCheck { ReadDataSubset = 50 }).ToListAsync();
        // A subset above 100 is sent as 100%.
        await proc.Check(repo.Config, new ResticCheck { ReadDataSubset = 150 }).ToListAsync();
        // When ReadDataAll and ReadDataPercent are both set, the last argument is --read-data.
        await proc.CheckAsync(repo.Config, new ResticCheck { ReadDataAll = true, ReadDataPercent = 10 }).ToListAsync();
        await proc.CheckAsync(repo.Config, new ResticCheck { ReadDataMB = 1 }).ToListAsync();

        // Only the last argument of each call is compared: the read-data value, with ReadDataMB 1
        // sent as 1M.
        Assert.Equal(["50%", "100%", "--read-data", "1M"], proc.Arguments.Select(a => a.Last()));
    }
}

/// <summary>
/// Runs alone, after the others: it moves this process, and the restic that it starts, five hours
/// west of Greenwich.
/// </summary>
[CollectionDefinition(nameof(WestOfGreenwich), DisableParallelization = true)]
public class WestOfGreenwich;

[Collection(nameof(WestOfGreenwich))]
public class LocalTimeTests
{
    [Fact]
    public async Task FindAsync_SendsTheBoundsInLocalTime()
    {
        // The old value, null when TZ was unset, is kept so that finally can put it back.
        string zone = Environment.GetEnvironmentVariable("TZ");
        // In Etc names the sign is inverted: Etc/GMT+5 is UTC-5.
        Environment.SetEnvironmentVariable("TZ", "Etc/GMT+5");
        // .NET caches the local zone, so the cache is cleared for TimeZoneInfo.Local to read the
        // new TZ.
        TimeZoneInfo.ClearCachedData();
        // With local time at 10:00 (15:00 UTC), the bound is 09:30. Sent in local time, it lies
        // before a.txt's mtime, so nothing matches; sent as a UTC wall clock, 14:30, restic would
        // read it in its own zone as after 10:00 and find a.txt.
        try
        {
            // A repository of its own, backed up while TZ is set, so restic also runs five hours
            // west.
            using var repo = new Repository();
            await repo.BackupAsync();

            // a.txt was written just now, after this bound.
            Assert.Empty(await repo.Proc.FindAsync(repo.Config, new ResticFind { Pattern = ["a.txt"], Newest = DateTimeOffset.Now.AddMinutes(-30) }).ToListAsync());
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            // The cache is cleared again so that later tests see the restored zone.
            TimeZoneInfo.ClearCachedData();
        }
    }
}
