// Backs a folder up into a restic repository and restores the newest snapshot, through ResticProc.
// Run it from the repository's root, where ./tools/linux-x64/restic is.
using ResticCommon;
using ResticCommon.Commands;
using ResticCommon.Models;
using ResticRunner;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: ResticRunner.Example <repository> <password> <folder to back up> <folder to restore into>");
    return 1;
}

var config = new ResticConfiguration { Repository = Path.GetFullPath(args[0]), Password = args[1] };
var restic = new ResticProc(useCache: true, useLock: true);

// Init runs only when the repository path is not an existing folder; any existing folder is passed
// straight to backup as an already initialised repository.
if (!Directory.Exists(config.Repository))
{
    InitResultModel init = await restic.Init(config, new ResticInit());
    Console.WriteLine($"initialised repository {init.ResticRepoId} with key {init.KeyId}");
}

// Each message restic reports during backup arrives as one BackupMessageModel; only the summary
// and error kinds are printed here, and every other kind, such as status messages, is passed over.
await foreach (BackupMessageModel message in restic.BackupAsync(config, new ResticBackup { Paths = [Path.GetFullPath(args[2])] }))
{
    if (message is BackupSummaryModel summary)
    {
        // SnapshotId[..8] prints the first eight characters of the new snapshot's id.
        Console.WriteLine($"backed up {summary.TotalFilesProcessed} files ({summary.FilesNew} new, {summary.FilesChanged} changed) as snapshot {summary.SnapshotId[..8]}");
    }
    else if (message is BackupErrorMessageModel error)
    {
        Console.WriteLine($"backup error: {error.Message ?? error.Error?.Message}");
    }
}

SnapshotModel newest = null;
// The loop leaves the last snapshot listed in newest, so which snapshot is listed and restored
// below depends on the order in which restic returns them.
await foreach (SnapshotModel snapshot in restic.Snapshots(config, new ResticSnapshots()))
{
    Console.WriteLine($"snapshot {snapshot.ShortId} of {string.Join(", ", snapshot.Paths)} at {snapshot.Time.ToLocalTime():yyyy-MM-dd HH:mm:ss} on {snapshot.Hostname}");
    newest = snapshot;
}

Console.WriteLine($"files of snapshot {newest.ShortId}:");
// Recursive lists the whole tree of the snapshot; only NodeModel items are printed, and other
// StructModel kinds are skipped.
await foreach (StructModel item in restic.ListAsync(config, new ResticLs { Snapshot = newest.Id, Recursive = true }))
{
    if (item is NodeModel node)
    {
        // Type is left-aligned in four columns and Size right-aligned in ten, so the sizes line up
        // in one column.
        Console.WriteLine($"  {node.Type,-4} {node.Size,10} {node.Path}");
    }
}

string target = Path.GetFullPath(args[3]);
await foreach (RestoreMessageModel message in restic.Restore(config, new ResticRestore { Snapshot = newest.Id, TargetToIncludePath = target }))
{
    if (message.MessageType == RestoreMessageModel.MessageTypes.summary)
    {
        Console.WriteLine($"restored {message.FilesRestored} files and folders ({message.BytesRestored} bytes) into {target}");
    }
}

return 0;
