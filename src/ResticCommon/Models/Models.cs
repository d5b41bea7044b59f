using System.Text.Json.Serialization;

namespace ResticCommon.Models
{
    public class StatsOnRestoreSizeModel
    {
        /// <summary>
        /// These keys must match the tool's JSON output; a missing key leaves the property at zero
        /// instead of failing deserialization.
        /// </summary>
        [JsonPropertyName("total_size")]
        public long TotalSize { get; set; }

        [JsonPropertyName("total_file_count")]
        public long TotalFilesCount { get; set; }

        [JsonPropertyName("snapshots_count")]
        public int SnapshotsCount { get; set; }
    }

    public class TagChangedMessageModel
    {
        /// <summary>
        /// Both ids stay null when the message omits them.
        /// </summary>
        [JsonPropertyName("old_snapshot_id")]
        public string OldSnapshotId { get; set; }

        [JsonPropertyName("new_snapshot_id")]
        public string NewSnapshotId { get; set; }
    }

    public abstract class TagMessageModel
    {
    }

    public class TagSummaryMessageModel
    {
        [JsonPropertyName("changed_snapshots")]
        public int ChangedSnapshots { get; set; }
    }
}
