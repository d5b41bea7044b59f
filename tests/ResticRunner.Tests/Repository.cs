using System.Diagnostics;
using System.Formats.Tar;
using ResticCommon;
using ResticCommon.Commands;
using ResticCommon.Models;
using ResticRunner;

namespace ResticRunner.Tests;

/// <summary>
/// A repository in a temporary folder, made through ResticProc, with a data folder to back up.
/// </summary>
public class Repository : IDisposable
{
    public const string Password = "pw";

    public Repository()
    {
        Folder = Directory.CreateTempSubdirectory("restic-test-").FullName;
        Data = Path.Combine(Folder, "data");
        Directory.CreateDirectory(Path.Combine(Data, "sub"));
        File.WriteAllText(Path.Combine(Data, "a.txt"), "hello");
        File.WriteAllText(Path.Combine(Data, "sub", "b.txt"), "world!");
        Config = ConfigFor("repo");
        InitResult = Proc.Init(Config, new ResticInit()).GetAwaiter().GetResult();
    }

    public RecordingProc Proc { get; } = new();

    public string Folder { get; }

    public string Data { get; }

    public ResticConfiguration Config { get; }

    public InitResultModel InitResult { get; }

    /// <summary>
    /// restic keeps its cache in the temporary folder too.
    /// </summary>
    public ResticConfiguration ConfigFor(string name, string password = Password) => new()
    {
        Repository = Path.Combine(Folder, name),
        Password = password,
        Environment = new() { ["RESTIC_CACHE_DIR"] = Path.Combine(Folder, "cache") },
    };

    /// <summary>
    /// Backs the data folder up and returns the new snapshot's id.
    /// </summary>
    public async Task<string> BackupAsync(string host = null)
    {
        var messages = await Proc.BackupAsync(Config, new ResticBackup { Paths = [Data], Host = host }).ToListAsync();
        return messages.OfType<BackupSummaryModel>().Single().SnapshotId;
    }

    /// <summary>
    /// What restic dump hands to the callback.
    /// </summary>
    public async Task<byte[]> DumpAsync(ResticDump args)
    {
        var bytes = new MemoryStream();
        await Proc.Dump(Config, args, (s, ct) => s.CopyToAsync(bytes, ct));
        return bytes.ToArray();
    }

    /// <summary>
    /// Runs whileLocked while restic dump holds its lock on the repository: a file larger than the
    /// pipe's buffer keeps dump, and its lock, alive until it is read.
    /// </summary>
    public async Task WhileLockedAsync(Func<Task> whileLocked)
    {
        File.WriteAllBytes(Path.Combine(Data, "big"), Random.Shared.GetItems<byte>(Enumerable.Range(0, 256).Select(i => (byte)i).ToArray(), 1 << 20));
        await BackupAsync();
        await Proc.Dump(Config, new ResticDump { Snapshot = "latest", File = Data + "/big" }, async (stream, ct) =>
        {
            await stream.ReadExactlyAsync(new byte[1], ct);
            await whileLocked();
            await stream.CopyToAsync(Stream.Null, ct);
        });
    }

    public static List<string> TarEntryNames(byte[] tar)
    {
        using var reader = new TarReader(new MemoryStream(tar));
        var names = new List<string>();
        while (reader.GetNextEntry() is { } entry)
        {
            names.Add(entry.Name);
        }
        return names;
    }

    public void Dispose() => Directory.Delete(Folder, true);
}

/// <summary>
/// Records the arguments of each restic process that it starts.
/// </summary>
public class RecordingProc(bool useCache = true, bool useLock = true) : ResticProc(useCache, useLock)
{
    public List<string[]> Arguments { get; } = [];

    /// <summary>
    /// Each restic process, held apart from the one that ResticProc disposes.
    /// </summary>
    public List<Process> Started { get; } = [];

    protected override void OnProcessCreated(Process process) => Arguments.Add(process.StartInfo.ArgumentList.ToArray());

    protected override void OnProcessStarted(Process process) => Started.Add(Process.GetProcessById(process.Id));
}

/// <summary>
/// Two snapshots of the data folder: the first on host-a; the second on host-b, after a.txt
/// changed and c.txt was added.
/// </summary>
public class TwoSnapshots : Repository
{
    public TwoSnapshots()
    {
        First = BackupAsync("host-a").GetAwaiter().GetResult();
        File.WriteAllText(Path.Combine(Data, "a.txt"), "changed");
        File.WriteAllText(Path.Combine(Data, "c.txt"), "new");
        Second = BackupAsync("host-b").GetAwaiter().GetResult();
    }

    public string First { get; }

    public string Second { get; }
}
