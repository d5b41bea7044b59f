/*
 * Models for restic's JSON output: one class per kind of line or summary that restic prints.
 * Abstract or plain bases marked JsonPolymorphic let System.Text.Json choose the derived class
 * from a discriminator field, message_type or struct_type, one line at a time. Properties with a
 * JsonPropertyName bind to restic's snake_case fields. Properties without one bind only to a JSON
 * field of the same name, as mapped by the serializer options in use, or are set directly in code.
 * One converter reads and writes the zoneless key creation time.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ResticCommon.Models
{
    /// <summary>
    /// The size and file count are long, so totals past int's limit of 2,147,483,647 still read.
    /// SnapshotsCount stays int.
    /// </summary>
    public class StatsOnRestoreSizeModel
    {
        [JsonPropertyName("total_size")]
        public long TotalSize { get; set; }

        [JsonPropertyName("total_file_count")]
        public long TotalFilesCount { get; set; }

        [JsonPropertyName("snapshots_count")]
        public int SnapshotsCount { get; set; }
    }

    /// <summary>
    /// Read when a tag line's message_type is "changed", through the discriminator on
    /// TagMessageModel. It carries the snapshot id from before the tag change and the id from after
    /// it.
    /// </summary>
    public class TagChangedMessageModel : TagMessageModel
    {
        [JsonPropertyName("old_snapshot_id")]
        public string OldSnapshotId { get; set; }

        [JsonPropertyName("new_snapshot_id")]
        public string NewSnapshotId { get; set; }
    }

    /// <summary>
    /// The message_type value must be "changed" or "summary". Any other value makes deserialization
    /// throw, because unrecognized discriminators are not ignored here and the abstract base cannot
    /// be created.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "message_type")]
    [JsonDerivedType(typeof(TagChangedMessageModel), "changed")]
    [JsonDerivedType(typeof(TagSummaryMessageModel), "summary")]
    public abstract class TagMessageModel
    {
    }

    public class TagSummaryMessageModel : TagMessageModel
    {
        [JsonPropertyName("changed_snapshots")]
        public int ChangedSnapshots { get; set; }
    }

    /// <summary>
    /// Has no JSON name, so it binds by property name or is filled in code from the
    /// changed-snapshot messages.
    /// </summary>
    public class TagResultModel
    {
        public List<TagChangedMessageModel> ChangedSnapshots { get; set; }
    }

    /// <summary>
    /// Neither property has a JSON name, so both take values only by property name or from code.
    /// </summary>
    public class InitResultModel
    {
        public string ResticRepoId { get; set; }

        public string KeyId { get; set; }
    }

    /// <summary>
    /// CompressionRatio is a double, so a fractional ratio keeps its fraction. The counts are long,
    /// like the sizes.
    /// </summary>
    public class StatsOnRawDataModel
    {
        [JsonPropertyName("total_size")]
        public long TotalSize { get; set; }

        [JsonPropertyName("total_uncompressed_size")]
        public long TotalUncompressedSize { get; set; }

        [JsonPropertyName("compression_ratio")]
        public double CompressionRatio { get; set; }

        [JsonPropertyName("total_blob_count")]
        public long TotalBlobCount { get; set; }

        [JsonPropertyName("snapshots_count")]
        public int SnapshotsCount { get; set; }
    }

    /// <summary>
    /// Adds nothing, and inherits all three properties and their JSON names from
    /// StatsOnRestoreSizeModel.
    /// </summary>
    public class StatsOnFilesByContentModel : StatsOnRestoreSizeModel;

    /// <summary>
    /// restic check prints only its summary on stdout; other message types read as this base.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "message_type", IgnoreUnrecognizedTypeDiscriminators = true)]
    [JsonDerivedType(typeof(CheckSummaryModel), "summary")]
    public class CheckMessageModel
    {
    }

    /// <summary>
    /// The base is concrete and unknown discriminators are ignored, so callers tell the summary
    /// apart with a type test. BrokenPacks stays null if the field is absent.
    /// </summary>
    public class CheckSummaryModel : CheckMessageModel
    {
        [JsonPropertyName("num_errors")]
        public int NumErrors { get; set; }

        [JsonPropertyName("broken_packs")]
        public string[] BrokenPacks { get; set; }

        [JsonPropertyName("suggest_repair_index")]
        public bool SuggestRepairIndex { get; set; }

        [JsonPropertyName("suggest_prune")]
        public bool SuggestPrune { get; set; }
    }

    /// <summary>
    /// A line of restic ls: the snapshot first, then one node for each file or folder.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "struct_type")]
    [JsonDerivedType(typeof(SnapshotModel), "snapshot")]
    [JsonDerivedType(typeof(NodeModel), "node")]
    public abstract class StructModel
    {
    }

    /// <summary>
    /// Time is a DateTimeOffset, so the offset written in the JSON time is kept. Paths and Tags
    /// stay null when absent.
    /// </summary>
    public class SnapshotModel : StructModel
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("short_id")]
        public string ShortId { get; set; }

        [JsonPropertyName("time")]
        public DateTimeOffset Time { get; set; }

        [JsonPropertyName("paths")]
        public string[] Paths { get; set; }

        [JsonPropertyName("hostname")]
        public string Hostname { get; set; }

        [JsonPropertyName("username")]
        public string Username { get; set; }

        [JsonPropertyName("tags")]
        public string[] Tags { get; set; }
    }

    /// <summary>
    /// Type is kept as raw text, not an enum, so an unfamiliar node type still reads. Size is long
    /// for large files.
    /// </summary>
    public class NodeModel : StructModel
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("path")]
        public string Path { get; set; }

        [JsonPropertyName("size")]
        public long Size { get; set; }

        [JsonPropertyName("mtime")]
        public DateTimeOffset Mtime { get; set; }
    }

    /// <summary>
    /// Filled from a line of restic find -l (path, size, time, snapshot), or read from one item
    /// of restic find --json (snapshot, hits, matches).
    /// </summary>
    public class FindFileModel
    {
        /// <summary>
        /// Path through SnapshotDate have no JSON name, so the find --json fields never fill them
        /// by that name. They keep their defaults unless they are set from parsed find -l text.
        /// </summary>
        public string Path { get; set; }

        public long Size { get; set; }

        public DateTimeOffset LastModifiedTime { get; set; }

        public string ShortSnapshotId { get; set; }

        public DateTimeOffset SnapshotDate { get; set; }

        [JsonPropertyName("snapshot")]
        public string Snapshot { get; set; }

        [JsonPropertyName("hits")]
        public int Hits { get; set; }

        /// <summary>
        /// Items are read as NodeModel, the declared type, not through StructModel. No struct_type
        /// field is needed in them, and one that is present is ignored.
        /// </summary>
        [JsonPropertyName("matches")]
        public NodeModel[] Matches { get; set; }
    }

    /// <summary>
    /// Each diff line must have message_type "change" or "statistics". Other values throw.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "message_type")]
    [JsonDerivedType(typeof(DiffChangeModel), "change")]
    [JsonDerivedType(typeof(DiffStatisticsModel), "statistics")]
    public abstract class DiffMessageModel
    {
    }

    public class DiffChangeModel : DiffMessageModel
    {
        [JsonPropertyName("path")]
        public string Path { get; set; }

        [JsonPropertyName("modifier")]
        public string Modifier { get; set; }
    }

    /// <summary>
    /// Added and Removed map a category name from restic to its count. Each stays null if its
    /// object is missing.
    /// </summary>
    public class DiffStatisticsModel : DiffMessageModel
    {
        [JsonPropertyName("source_snapshot")]
        public string SourceSnapshot { get; set; }

        [JsonPropertyName("target_snapshot")]
        public string TargetSnapshot { get; set; }

        [JsonPropertyName("changed_files")]
        public int ChangedFiles { get; set; }

        [JsonPropertyName("added")]
        public Dictionary<string, long> Added { get; set; }

        [JsonPropertyName("removed")]
        public Dictionary<string, long> Removed { get; set; }
    }

    /// <summary>
    /// Keep and Remove come from the JSON and stay null when it omits them or holds null.
    /// </summary>
    public class ForgetEntry
    {
        [JsonPropertyName("tags")]
        public string[] Tags { get; set; }

        [JsonPropertyName("host")]
        public string Host { get; set; }

        [JsonPropertyName("paths")]
        public string[] Paths { get; set; }

        [JsonPropertyName("keep")]
        public SnapshotModel[] Keep { get; set; }

        [JsonPropertyName("remove")]
        public SnapshotModel[] Remove { get; set; }

        /// <summary>
        /// JsonIgnore keeps Kept and Removed out of reading and writing, so only code sets them.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<SnapshotModel> Kept { get; set; }

        [JsonIgnore]
        public IReadOnlyList<SnapshotModel> Removed { get; set; }
    }

    /// <summary>
    /// Backup lines are dispatched on message_type among four kinds. A value outside status, error,
    /// warning and summary throws.
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "message_type")]
    [JsonDerivedType(typeof(BackupStatusModel), "status")]
    [JsonDerivedType(typeof(BackupErrorMessageModel), "error")]
    [JsonDerivedType(typeof(BackupWarningMessageModel), "warning")]
    [JsonDerivedType(typeof(BackupSummaryModel), "summary")]
    public abstract class BackupMessageModel
    {
    }

    public class BackupStatusModel : BackupMessageModel
    {
        [JsonPropertyName("percent_done")]
        public double PercentDone { get; set; }

        [JsonPropertyName("total_files")]
        public long TotalFiles { get; set; }

        [JsonPropertyName("files_done")]
        public long FilesDone { get; set; }

        [JsonPropertyName("total_bytes")]
        public long TotalBytes { get; set; }

        [JsonPropertyName("bytes_done")]
        public long BytesDone { get; set; }

        [JsonPropertyName("current_files")]
        public string[] CurrentFiles { get; set; }
    }

    /// <summary>
    /// Error reuses RestoreOperationErrorModel, so any extra fields of the nested error object are
    /// kept in its ExtensionData.
    /// </summary>
    public class BackupErrorMessageModel : BackupMessageModel
    {
        /// <summary>
        /// The text of a plain error line, or the message of restic's exit_error.
        /// </summary>
        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("error")]
        public RestoreOperationErrorModel Error { get; set; }

        [JsonPropertyName("during")]
        public string During { get; set; }

        [JsonPropertyName("item")]
        public string Item { get; set; }
    }

    public class BackupWarningMessageModel : BackupMessageModel
    {
        [JsonPropertyName("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// TotalDuration is a double, so fractional durations keep their fraction. SnapshotId stays
    /// null if the line has none.
    /// </summary>
    public class BackupSummaryModel : BackupMessageModel
    {
        [JsonPropertyName("files_new")]
        public long FilesNew { get; set; }

        [JsonPropertyName("files_changed")]
        public long FilesChanged { get; set; }

        [JsonPropertyName("files_unmodified")]
        public long FilesUnmodified { get; set; }

        [JsonPropertyName("data_added")]
        public long DataAdded { get; set; }

        [JsonPropertyName("total_files_processed")]
        public long TotalFilesProcessed { get; set; }

        [JsonPropertyName("total_bytes_processed")]
        public long TotalBytesProcessed { get; set; }

        [JsonPropertyName("total_duration")]
        public double TotalDuration { get; set; }

        [JsonPropertyName("snapshot_id")]
        public string SnapshotId { get; set; }
    }

    /// <summary>
    /// Unlike the polymorphic bases, one flat class holds every restore message. MessageType
    /// separates them, and fields a message lacks keep their defaults.
    /// </summary>
    public class RestoreMessageModel
    {
        /// <summary>
        /// The members are lowercase to match restic's message_type text. A string naming no member
        /// makes deserialization fail.
        /// </summary>
        public enum MessageTypes
        {
            status,
            success,
            ignored,
            error,
            summary,
        }

        [JsonPropertyName("message_type")]
        [JsonConverter(typeof(JsonStringEnumConverter<MessageTypes>))]
        public MessageTypes MessageType { get; set; }

        /// <summary>
        /// CurrentFiles, FilesProcessed, Duration and the last three counts have no JSON name. They
        /// bind only by property name under the options in use, or are set in code.
        /// </summary>
        public List<string> CurrentFiles { get; set; }

        /// <summary>
        /// PercentDone is a decimal here, where the status models use double.
        /// </summary>
        [JsonPropertyName("percent_done")]
        public decimal PercentDone { get; set; }

        [JsonPropertyName("total_files")]
        public long TotalFiles { get; set; }

        [JsonPropertyName("files_restored")]
        public long FilesRestored { get; set; }

        [JsonPropertyName("files_skipped")]
        public int FilesSkipped { get; set; }

        [JsonPropertyName("total_bytes")]
        public long TotalBytes { get; set; }

        [JsonPropertyName("bytes_restored")]
        public long BytesRestored { get; set; }

        /// <summary>
        /// An int accepts only whole numbers. A seconds_elapsed of 1.5 makes reading throw, while 2
        /// reads as 2.
        /// </summary>
        [JsonPropertyName("seconds_elapsed")]
        public int SecondsElapsed { get; set; }

        public List<string> FilesProcessed { get; set; }

        public TimeSpan Duration { get; set; }

        public int FilesNew { get; set; }

        public int FilesChanged { get; set; }

        public int FilesUnmodified { get; set; }
    }

    /// <summary>
    /// The seconds fields are nullable, so a missing or null value stays null rather than reading
    /// as 0.
    /// </summary>
    public class RestoreStatusModel
    {
        [JsonPropertyName("total_files")]
        public long TotalFiles { get; set; }

        [JsonPropertyName("files_restored")]
        public long FilesRestored { get; set; }

        [JsonPropertyName("total_bytes")]
        public long TotalBytes { get; set; }

        [JsonPropertyName("bytes_restored")]
        public long BytesRestored { get; set; }

        [JsonPropertyName("percent_done")]
        public double PercentDone { get; set; }

        [JsonPropertyName("seconds_elapsed")]
        public double? SecondsElapsed { get; set; }

        [JsonPropertyName("seconds_remaining")]
        public double? SecondsRemaining { get; set; }
    }

    /// <summary>
    /// SecondsElapsed stays null when absent, so "not reported" is kept apart from zero seconds.
    /// </summary>
    public class RestoreSummaryModel
    {
        [JsonPropertyName("total_files")]
        public long TotalFiles { get; set; }

        [JsonPropertyName("files_restored")]
        public long FilesRestored { get; set; }

        [JsonPropertyName("total_bytes")]
        public long TotalBytes { get; set; }

        [JsonPropertyName("bytes_restored")]
        public long BytesRestored { get; set; }

        [JsonPropertyName("seconds_elapsed")]
        public double? SecondsElapsed { get; set; }
    }

    /// <summary>
    /// ExtensionData collects every other field of the error object. For example,
    /// {"message":"x","code":2} sets Message to "x" and puts code into ExtensionData.
    /// </summary>
    public class RestoreOperationErrorModel
    {
        /// <summary>
        /// Left out on writing when null, so the output has no "message": null.
        /// </summary>
        [JsonPropertyName("message")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Message { get; set; }

        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }

    /// <summary>
    /// The line's own message_type has no matching property, so it lands in ExtensionData with any
    /// other unmapped fields.
    /// </summary>
    public class RestoreErrorMessageModel
    {
        [JsonPropertyName("error")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public RestoreOperationErrorModel? Error { get; set; }

        [JsonPropertyName("during")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? During { get; set; }

        [JsonPropertyName("item")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Item { get; set; }

        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }

    public class RestoreWarningMessageModel
    {
        [JsonPropertyName("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Unlike the other models, the JSON names here are camelCase. Because Id and UserName are
    /// required, JSON missing "id" or "userName" fails to deserialize, and code creating a KeyModel
    /// must set both.
    /// </summary>
    public class KeyModel
    {
        [JsonPropertyName("id")]
        public required string Id { get; set; }

        [JsonPropertyName("current")]
        public bool IsCurrent { get; set; }

        [JsonPropertyName("userName")]
        public required string UserName { get; set; }

        [JsonPropertyName("hostName")]
        public string HostName { get; set; }

        /// <summary>
        /// Uses the custom converter, because the value has no zone and the default DateTimeOffset
        /// reading expects ISO 8601 text.
        /// </summary>
        [JsonPropertyName("created")]
        [JsonConverter(typeof(CreatedJsonConverter))]
        public DateTimeOffset DateCreated { get; set; }
    }

    /// <summary>
    /// Reads restic's key creation time, "2026-12-13 16:06:39": local time with no zone.
    /// </summary>
    public class CreatedJsonConverter : JsonConverter<DateTimeOffset>
    {
        /// <summary>
        /// A 24-hour clock with a space between date and time, and no zone or fractional seconds.
        /// </summary>
        private const string Format = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// AssumeLocal attaches the machine's own offset for that date. For example, 16:06:39 read
        /// on a machine at UTC+02:00 becomes 16:06:39 +02:00. A JSON null or text in another shape
        /// makes ParseExact throw.
        /// </summary>
        public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => DateTimeOffset.ParseExact(reader.GetString(), Format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

        /// <summary>
        /// The value is converted to local time before formatting, so the written text is the
        /// machine's wall clock. A value of 14:06:39 +00:00 on a UTC+02:00 machine writes 16:06:39,
        /// and Read on the same machine gets back the same instant.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options)
            => writer.WriteStringValue(value.ToLocalTime().ToString(Format, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// None of these properties has a JSON name. They bind only by property name, or are set from
    /// copy output text in code.
    /// </summary>
    public class CopyMessageModel
    {
        public string OutputText { get; set; }

        public string SnapshotShortId { get; set; }

        public DateTimeOffset SnapshotTime { get; set; }

        public string User { get; set; }

        public string Host { get; set; }
    }
}
