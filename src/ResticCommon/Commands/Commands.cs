/*
 * Declares the option objects handed to the runner, one ResticCommand subclass per restic command,
 * each a set of settable properties with no logic of its own. Commands that filter by host, tag or
 * snapshot also implement IResticHostsFilter, IResticTagsFilter or IResticSnapshotsFilter, so one
 * piece of code can read those filters from any of them. Nullable numbers and dates mark an unset
 * option with null, while plain bool and int options read as false or 0 when unset. Only the array
 * properties given [] start out empty rather than null. LoggingExt.Log passes a message to
 * Trace.WriteLine, so it reaches only the registered trace listeners.
 */
using System.Diagnostics;

namespace ResticCommon.Commands
{
    /// <summary>
    /// The arguments of one restic command.
    /// </summary>
    public abstract class ResticCommand
    {
    }

    /// <summary>
    /// Sent as one --host flag for each host.
    /// </summary>
    public interface IResticHostsFilter
    {
        /// <summary>
        /// The setter lets code that knows only the interface replace the filter, not just read it.
        /// </summary>
        string[] Hosts { get; set; }
    }

    /// <summary>
    /// Sent as one comma-joined --tag flag.
    /// </summary>
    public interface IResticTagsFilter
    {
        string[] Tags { get; set; }
    }

    /// <summary>
    /// Sent as one --snapshot flag for each snapshot.
    /// </summary>
    public interface IResticSnapshotsFilter
    {
        string[] Snapshots { get; set; }
    }

    /// <summary>
    /// Json is the first member, so an unset ResticCopy.OutputFormat reads as Json.
    /// </summary>
    public enum ResticOutputFormat
    {
        Json,
        Text,
    }

    /// <summary>
    /// Raw is the first member, so an unset ResticDump.Format reads as Raw.
    /// </summary>
    public enum ResticDumpFormat
    {
        Raw,
        Tar,
        Zip,
    }

    public static class LoggingExt
    {
        /// <summary>
        /// Trace.WriteLine hands the line to each listener in Trace.Listeners; nothing reaches the
        /// console unless a console listener has been added.
        /// </summary>
        public static void Log(string message) => Trace.WriteLine(message);
    }

    public class ResticInit : ResticCommand
    {
        public string FromRepository { get; set; }

        public string FromPassword { get; set; }

        public bool CopyChunkerParams { get; set; }
    }

    public class ResticStats : ResticCommand, IResticHostsFilter, IResticTagsFilter
    {
        public string Snapshot { get; set; }

        public string[] Hosts { get; set; }

        public string[] Tags { get; set; }
    }

    public class ResticCheck : ResticCommand
    {
        /// <summary>
        /// Null marks an unset subset; ReadDataPercent and ReadDataMB below are plain ints, so for
        /// them an unset value cannot be told apart from 0.
        /// </summary>
        public int? ReadDataSubset { get; set; }

        public bool ReadDataAll { get; set; }

        public int ReadDataPercent { get; set; }

        public int ReadDataMB { get; set; }
    }

    public class ResticSnapshots : ResticCommand, IResticHostsFilter, IResticTagsFilter
    {
        public string[] Hosts { get; set; }

        public string[] Tags { get; set; }
    }

    public class ResticFind : ResticCommand, IResticHostsFilter, IResticTagsFilter, IResticSnapshotsFilter
    {
        public string[] Pattern { get; set; }

        public bool IgnoreCase { get; set; }

        /// <summary>
        /// Newest and Oldest are nullable, so null means no time bound was given.
        /// </summary>
        public DateTimeOffset? Newest { get; set; }

        public DateTimeOffset? Oldest { get; set; }

        public string[] Hosts { get; set; }

        public string[] Tags { get; set; }

        public string[] Snapshots { get; set; }
    }

    public class ResticDiff : ResticCommand
    {
        public string Snapshot1 { get; set; }

        public string Snapshot2 { get; set; }

        public string SourceSnapshot { get; set; }

        public string TargetSnapshot { get; set; }

        public string[] Snapshots { get; set; }

        public bool MetadataChanges { get; set; }

        public bool StatsOnly { get; set; }
    }

    public class ResticLs : ResticCommand, IResticHostsFilter, IResticTagsFilter
    {
        public string Snapshot { get; set; }

        public string Path { get; set; }

        public bool Recursive { get; set; }

        /// <summary>
        /// restic's own arguments: the snapshot, then the folders to list.
        /// </summary>
        public string[] Paths { get; set; }

        public string[] Hosts { get; set; }

        public string[] Tags { get; set; }
    }

    public class ResticForget : ResticCommand, IResticHostsFilter, IResticTagsFilter
    {
        public string SnapshotId { get; set; }

        public bool DryRun { get; set; }

        public bool Prune { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// Each Keep count is nullable, so null, meaning unset, differs from an explicit 0.
        /// </summary>
        public int? KeepLast { get; set; }

        public int? KeepHourly { get; set; }

        public int? KeepDaily { get; set; }

        public int? KeepWeekly { get; set; }

        public int? KeepMonthly { get; set; }

        public int? KeepYearly { get; set; }

        /// <summary>
        /// The KeepWithin values are kept as text and not as TimeSpan, so no duration format is
        /// checked here.
        /// </summary>
        public string KeepWithin { get; set; }

        public string KeepWithinHourly { get; set; }

        public string KeepWithinDaily { get; set; }

        public string KeepWithinWeekly { get; set; }

        public string KeepWithinMonthly { get; set; }

        public string KeepWithinYearly { get; set; }

        /// <summary>
        /// Starts as an empty array, so reading it needs no null check unless a caller sets it to
        /// null.
        /// </summary>
        public string[] KeepTags { get; set; } = [];

        public string[] Hosts { get; set; }

        public string[] Tags { get; set; }
    }

    public class ResticPrune : ResticCommand
    {
        /// <summary>
        /// Always sent; restic's own default.
        /// </summary>
        public string MaxUnused { get; set; } = "5%";

        public string MaxRepackSize { get; set; }

        public bool RepackCacheableOnly { get; set; }

        public bool RepackSmall { get; set; }

        public bool RepackUncompressed { get; set; }

        /// <summary>
        /// Unlike ResticForget.KeepTags this has no initialiser, so it is null until set.
        /// </summary>
        public string[] KeepTags { get; set; }
    }

    public class ResticBackup : ResticCommand
    {
        public string[] Paths { get; set; }

        public string[] Tags { get; set; }

        public string Host { get; set; }

        public bool DryRun { get; set; }

        public bool Force { get; set; }

        public bool NoScan { get; set; }

        public bool OneFileSystem { get; set; }

        public bool UseFsSnapshot { get; set; }

        public string[] Exclude { get; set; }

        public string[] IExclude { get; set; }

        public string ExcludeFile { get; set; }

        public string IExcludeFile { get; set; }

        public string ExcludeLargerThan { get; set; }

        public bool ExcludeCaches { get; set; }

        /// <summary>
        /// These limits are nullable ints, so null means the option was not given.
        /// </summary>
        public int? ReadConcurrency { get; set; }

        public int? PackSize { get; set; }

        public int? LimitUpload { get; set; }

        public int? LimitDownload { get; set; }

        public int? UploadConcurrency { get; set; }
    }

    public class ResticRestore : ResticCommand, IResticHostsFilter, IResticTagsFilter
    {
        public string Snapshot { get; set; }

        public string Target { get; set; }

        public string TargetToIncludePath { get; set; }

        public bool Verify { get; set; }

        public bool Delete { get; set; }

        /// <summary>
        /// The three filter arrays start empty, like ResticForget.KeepTags, not null.
        /// </summary>
        public string[] IncludePatterns { get; set; } = [];

        public string[] Include { get; set; } = [];

        public string[] Exclude { get; set; } = [];

        public FileInfo Local { get; set; }

        public string[] Hosts { get; set; }

        public string[] Tags { get; set; }
    }

    public class ResticDump : ResticCommand, IResticHostsFilter, IResticTagsFilter
    {
        public string Snapshot { get; set; }

        public string File { get; set; }

        public ResticDumpFormat Format { get; set; }

        public string[] Hosts { get; set; }

        public string[] Tags { get; set; }
    }

    public class ResticKeyList : ResticCommand
    {
    }

    public class ResticKeyAdd : ResticCommand
    {
        public string NewPassword { get; set; }
    }

    public class ResticKeyRemove : ResticCommand
    {
        public string Id { get; set; }
    }

    public class ResticUnlock : ResticCommand
    {
        public bool RemoveAll { get; set; }
    }

    public class ResticCopy : ResticCommand, IResticHostsFilter, IResticTagsFilter
    {
        public ResticOutputFormat OutputFormat { get; set; }

        public string FromRepository { get; set; }

        public string FromPassword { get; set; }

        public string SnapshotId { get; set; }

        public string[] Hosts { get; set; }

        public string[] Tags { get; set; }
    }

    public class ResticTag : ResticCommand
    {
        public string[] Snapshots { get; set; }

        public string Path { get; set; }

        public string Host { get; set; }

        public string[] Tags { get; set; }

        /// <summary>
        /// Add, Remove and Set have no initialiser, so each is null until set.
        /// </summary>
        public string[] Add { get; set; }

        public string[] Remove { get; set; }

        public string[] Set { get; set; }
    }
}
