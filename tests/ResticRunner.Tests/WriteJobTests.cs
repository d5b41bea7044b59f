/*
 * Runs the jobs that change a repository, each test on a fresh Repository made in the field
 * initializer and deleted by Dispose, since xUnit creates a new class instance for each test. A
 * test makes the snapshots it needs through repo.BackupAsync, runs the job through repo.Proc, then
 * reads the result back through Snapshots, DumpAsync or the recorded arguments. Two tests use
 * WhileLockedAsync to keep restic dump's lock held while they cancel a prune or unlock. Failures
 * are checked as the typed exceptions that ResticProc raises from restic's exit code.
 */
using ResticCommon;
using ResticCommon.Commands;
using ResticCommon.Models;
using Xunit;

namespace ResticRunner.Tests;

/// <summary>
/// The jobs that change a repository, each on a repository of its own.
/// </summary>
public sealed class WriteJobTests : IDisposable
{
    private readonly Repository repo = new();

    public void Dispose() => repo.Dispose();

    /// <summary>
    /// Lists the snapshots of repo.Config unless another configuration is passed; AsTask lets
    /// Assert.ThrowsAsync await the list.
    /// </summary>
    private Task<List<SnapshotModel>> Snapshots(ResticConfiguration config = null) =>
        repo.Proc.Snapshots(config ?? repo.Config, new ResticSnapshots()).ToListAsync().AsTask();

    [Fact]
    public async Task Backup_StoresATarOfThePathsAsOneFile()
    {
        var messages = await repo.Proc.Backup(repo.Config, new ResticBackup { Paths = [repo.Data], Tags = ["tar"] }).ToListAsync();

        var summary = messages.OfType<BackupSummaryModel>().Single();
        // The summary's SnapshotId must name the only snapshot listed, which carries the tag.
        var snapshot = Assert.Single(await Snapshots());
        Assert.Equal(summary.SnapshotId, snapshot.Id);
        Assert.Equal(["tar"], snapshot.Tags);
        var tar = await repo.DumpAsync(new ResticDump { Snapshot = snapshot.Id, File = repo.Data });
        // tar stores the absolute path without its leading '/'.
        Assert.Contains(repo.Data[1..] + "/sub/b.txt", Repository.TarEntryNames(tar));
        // restic prints nothing on stdout when it fails: its exit code tells.
        await Assert.ThrowsAsync<ResticRepositoryDoesNotExistException>(() => repo.Proc.Backup(repo.ConfigFor("none"), new ResticBackup { Paths = [repo.Data] }).ToListAsync().AsTask());
    }

    [Fact]
    public async Task BackupAsync_YieldsStatusAndSummary()
    {
        // The second path doesn't exist: restic still makes the snapshot and reports a warning.
        var messages = await repo.Proc.BackupAsync(repo.Config, new ResticBackup { Paths = [repo.Data, Path.Combine(repo.Folder, "missing")], Host = "h" }).ToListAsync();

        var summary = messages.OfType<BackupSummaryModel>().Single();
        // FilesNew counts a.txt and sub/b.txt, both new in an empty repository.
        Assert.Equal(2, summary.FilesNew);
        Assert.Equal(summary.SnapshotId, Assert.Single(await Snapshots()).Id);
        // restic's warning about the missing path comes from its error output.
        Assert.Contains(messages.OfType<BackupErrorMessageModel>(), m => m.Message.Contains("missing does not exist"));
    }

    [Fact]
    public async Task Forget_AppliesTheKeepPolicyAndPrunes()
    {
        string first = await repo.BackupAsync();
        string second = await repo.BackupAsync();
        string third = await repo.BackupAsync();

        // Without the cache, restic warns on stdout after the JSON when it prunes.
        var groups = await new ResticProc(useCache: false, useLock: true).Forget(repo.Config, new ResticForget { KeepLast = 2, Prune = true }).ToListAsync();

        var group = Assert.Single(groups);
        // KeepLast 2 keeps the two newest, listed newest first, and removes first.
        Assert.Equal([third, second], group.Keep.Select(s => s.Id));
        Assert.Equal([first], group.Remove.Select(s => s.Id));
        // Snapshots are listed oldest first.
        Assert.Equal([second, third], (await Snapshots()).Select(s => s.Id));

        // second and third fall within the same hour here, so KeepHourly 1 keeps only third.
        var entries = await repo.Proc.ForgetAsync(repo.Config, new ResticForget { KeepHourly = 1 }).ToListAsync();

        // ForgetAsync's entries call the lists Kept and Removed, where Forget's groups use Keep
        // and Remove.
        Assert.Equal([third], Assert.Single(entries).Kept.Select(s => s.Id));
        Assert.Equal([second], entries[0].Removed.Select(s => s.Id));
        Assert.Equal([third], (await Snapshots()).Select(s => s.Id));
    }

    [Fact]
    public async Task ForgetAsync_DryRunThatKeepsAll_RemovesNothing()
    {
        string id = await repo.BackupAsync();

        // restic prints "remove": null when a group loses nothing.
        var entry = Assert.Single(await repo.Proc.ForgetAsync(repo.Config, new ResticForget { DryRun = true, KeepDaily = 3, KeepTags = ["a", "b"] }).ToListAsync());

        // A null remove list becomes an empty Removed.
        Assert.Empty(entry.Removed);
        Assert.Equal([id], entry.Kept.Select(s => s.Id));
        // Only the first seven arguments are compared; the keep tags are joined by a comma into
        // one value.
        Assert.Equal(["forget", "--json", "--dry-run", "--keep-daily", "3", "--keep-tag", "a,b"], repo.Proc.Arguments.Last()[..7]);
    }

    [Fact]
    public async Task Prune_RemovesUnusedData()
    {
        await repo.BackupAsync();
        File.WriteAllText(Path.Combine(repo.Data, "a.txt"), "gone after the prune");
        await repo.BackupAsync();
        // Forgetting the first snapshot leaves a.txt's old content unreferenced, which gives the
        // first prune data to remove.
        await repo.Proc.ForgetAsync(repo.Config, new ResticForget { KeepHourly = 1 }).ToListAsync();

        var lines = await repo.Proc.Prune(repo.Config, new ResticPrune()).ToListAsync();
        // A second prune right after the first finds nothing left, so its "this removes:" line
        // ends in 0 B.
        var again = await repo.Proc.PruneCommandAsync(repo.Config, new ResticPrune()).ToListAsync();

        Assert.Contains(lines, l => l.StartsWith("this removes:") && !l.EndsWith(" 0 B"));
        Assert.Contains(again, l => l.StartsWith("this removes:") && l.EndsWith(" 0 B"));
    }

    [Fact]
    public async Task Cancel_StopsTheRunningRestic()
    {
        // prune waits for dump's lock until it is cancelled.
        await repo.WhileLockedAsync(async () =>
        {
            // Each prune runs while dump holds the lock, so it waits until its token cancels it
            // after one second.
            Func<CancellationToken, IAsyncEnumerable<string>>[] prunes =
            [
                t => repo.Proc.Prune(repo.Config, new ResticPrune(), t),
                t => repo.Proc.PruneCommandAsync(repo.Config, new ResticPrune(), t),
            ];
            foreach (var prune in prunes)
            {
                using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(1));
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => prune(cancel.Token).ToListAsync().AsTask());
                // Started holds a handle of its own for each process; the last one must exit
                // within ten seconds, so cancelling must end restic itself, not only the
                // enumeration.
                Assert.True(repo.Proc.Started.Last().WaitForExit(TimeSpan.FromSeconds(10)));
            }
        });
    }

    [Fact]
    public async Task Keys_AreAddedListedAndRemoved()
    {
        string id = await repo.Proc.KeyAdd(repo.Config, new ResticKeyAdd { NewPassword = "second" });

        // KeyAdd returns the new key's full id.
        Assert.Matches("^[0-9a-f]{64}$", id);
        // The second password opens the same repository through the new key, which is then the
        // current one.
        var config = repo.ConfigFor("repo", "second");
        var keys = await repo.Proc.KeyList(config, new ResticKeyList()).ToListAsync();
        Assert.Equal(new[] { repo.InitResult.KeyId, id }.Order(), keys.Select(k => k.Id).Order());
        var current = keys.Single(k => k.IsCurrent);
        // The new key records the current user and machine.
        Assert.Equal((id, Environment.UserName, Environment.MachineName), (current.Id, current.UserName, current.HostName));
        Assert.InRange(current.DateCreated, DateTimeOffset.Now.AddMinutes(-5), DateTimeOffset.Now);

        // Removing the key from Init through the new key leaves only the new key.
        await repo.Proc.KeyRemove(config, new ResticKeyRemove { Id = repo.InitResult.KeyId });

        Assert.Equal(id, Assert.Single(await repo.Proc.KeyList(config, new ResticKeyList()).ToListAsync()).Id);
    }

    [Fact]
    public async Task Unlock_RemovesLocksOfLiveProcessesOnlyWithRemoveAll()
    {
        // restic keeps one lock file per lock in the repository's locks folder.
        string locks = Path.Combine(repo.Config.Repository, "locks");
        var counts = new List<int>();

        await repo.WhileLockedAsync(async () =>
        {
            counts.Add(Directory.GetFiles(locks).Length);
            await repo.Proc.Unlock(repo.Config, new ResticUnlock());
            counts.Add(Directory.GetFiles(locks).Length);
            await repo.Proc.Unlock(repo.Config, new ResticUnlock { RemoveAll = true });
            counts.Add(Directory.GetFiles(locks).Length);
        });

        // Plain unlock keeps dump's lock because dump is still running; RemoveAll deletes it: 1,
        // then 1, then 0.
        Assert.Equal([1, 1, 0], counts);
    }

    [Fact]
    public async Task Copy_CopiesEachSnapshotFromAnotherRepository()
    {
        string id = await repo.BackupAsync();
        var target = repo.ConfigFor("target");
        await repo.Proc.Init(target, new ResticInit());
        var viaEnvironment = repo.ConfigFor("other");
        await repo.Proc.Init(viaEnvironment, new ResticInit());
        // This repository names its source through the RESTIC_FROM_* variables, so the ResticCopy
        // it is given below stays empty.
        viaEnvironment.Environment["RESTIC_FROM_REPOSITORY"] = repo.Config.Repository;
        viaEnvironment.Environment["RESTIC_FROM_PASSWORD"] = Repository.Password;

        var fromRepo = new ResticCopy { FromRepository = repo.Config.Repository, FromPassword = Repository.Password };
        // CopyAsync yields one parsed message per copied snapshot; Copy yields restic's output
        // lines.
        var copied = await repo.Proc.CopyAsync(target, fromRepo).ToListAsync();
        var lines = await repo.Proc.Copy(viaEnvironment, new ResticCopy()).ToListAsync();

        var message = Assert.Single(copied);
        Assert.Equal((id[..8], Environment.UserName, Environment.MachineName), (message.SnapshotShortId, message.User, message.Host));
        Assert.Contains(lines, l => l.OutputText.StartsWith($"snapshot {id[..8]} of ["));
        // Each target now holds the one snapshot that was copied.
        Assert.Single(await Snapshots(target));
        Assert.Single(await Snapshots(viaEnvironment));

        // A snapshot taken west of Greenwich: restic prints its time with a negative offset.
        repo.Config.Environment["TZ"] = "Etc/GMT+5";
        string west = await repo.BackupAsync();
        // Only the new snapshot is copied, because id is already in target.
        var copiedWest = Assert.Single(await repo.Proc.CopyAsync(target, fromRepo).ToListAsync());
        Assert.Equal((west[..8], TimeSpan.FromHours(-5)), (copiedWest.SnapshotShortId, copiedWest.SnapshotTime.Offset));
    }

    [Fact]
    public async Task Tag_AddsSetsAndRemovesTags()
    {
        string first = await repo.BackupAsync();
        string second = await repo.BackupAsync();

        // Each tag change gives the snapshot a new id, so set finds the x-tagged snapshot under
        // its new id, and remove finds it under the next one.
        var added = await repo.Proc.Tag(repo.Config, new ResticTag { Snapshots = [first], Add = ["x"] });
        var set = await repo.Proc.Tag(repo.Config, new ResticTag { Tags = ["x"], Set = ["y", "z"] });
        var removed = await repo.Proc.Tag(repo.Config, new ResticTag { Tags = ["y"], Remove = ["y"] });

        Assert.Equal(first, Assert.Single(added.ChangedSnapshots).OldSnapshotId);
        Assert.Equal(added.ChangedSnapshots[0].NewSnapshotId, Assert.Single(set.ChangedSnapshots).OldSnapshotId);
        string tagged = Assert.Single(removed.ChangedSnapshots).NewSnapshotId;
        var snapshots = await Snapshots();
        Assert.Equal(["z"], snapshots.Single(s => s.Id == tagged).Tags);
        // second was never tagged, so its Tags stay null rather than empty.
        Assert.Null(snapshots.Single(s => s.Id == second).Tags);
    }

    [Fact]
    public async Task Failures_RaiseTheTypedExceptionWithResticsMessage()
    {
        var wrongPassword = await Assert.ThrowsAsync<ResticWrongPasswordException>(() => Snapshots(repo.ConfigFor("repo", "wrong")));
        var missing = await Assert.ThrowsAsync<ResticRepositoryDoesNotExistException>(() => Snapshots(repo.ConfigFor("none")));
        // unlock runs without --json, so restic's error is plain text.
        var missingText = await Assert.ThrowsAsync<ResticRepositoryDoesNotExistException>(() => repo.Proc.Unlock(repo.ConfigFor("none"), new ResticUnlock()));
        // A prefix that matches no snapshot gives exit code 1 and so the base exception.
        var error = await Assert.ThrowsAsync<ResticException>(() => repo.Proc.Diff(repo.Config, new ResticDiff { Snapshot1 = "abcdef", Snapshot2 = "latest" }).ToListAsync().AsTask());

        // Each message is restic's own error text.
        Assert.Equal("Fatal: wrong password or no key found", wrongPassword.Message);
        Assert.StartsWith("Fatal: repository does not exist: unable to open config file", missing.Message);
        Assert.StartsWith("Fatal: repository does not exist: unable to open config file", missingText.Message);
        Assert.Equal((1, "Fatal: no matching ID found for prefix \"abcdef\""), (error.ExitCode, error.Message));
    }
}
