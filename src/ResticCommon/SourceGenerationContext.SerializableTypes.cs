using ResticCommon.Models;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ResticCommon
{
    [JsonSerializable(typeof(DiffMessageModel))]
    [JsonSerializable(typeof(DiffChangeModel))]
    [JsonSerializable(typeof(DiffStatisticsModel))]
    [JsonSerializable(typeof(SnapshotModel))]
    [JsonSerializable(typeof(StructModel))]
    [JsonSerializable(typeof(NodeModel))]
    [JsonSerializable(typeof(DiffStatisticsModel))]
    [JsonSerializable(typeof(BackupStatusModel))]
    [JsonSerializable(typeof(BackupErrorMessageModel))]
    [JsonSerializable(typeof(BackupWarningMessageModel))]
    [JsonSerializable(typeof(BackupSummaryModel))]
    [JsonSerializable(typeof(RestoreStatusModel))]
    [JsonSerializable(typeof(RestoreErrorMessageModel))]
    [JsonSerializable(typeof(RestoreWarningMessageModel))]
    [JsonSerializable(typeof(RestoreSummaryModel))]
    [JsonSerializable(typeof(StatsOnRawDataModel))]
    [JsonSerializable(typeof(StatsOnRestoreSizeModel))]
    [JsonSerializable(typeof(StatsOnFilesByContentModel))]
    [JsonSerializable(typeof(KeyModel))]
    [JsonSerializable(typeof(ForgetEntry))]
    [JsonSerializable(typeof(List<ForgetEntry>))]
    [JsonSerializable(typeof(CheckMessageModel))]
    [JsonSerializable(typeof(CheckSummaryModel))]
    [JsonSerializable(typeof(TagMessageModel))]
    [JsonSerializable(typeof(TagSummaryMessageModel))]
    [JsonSerializable(typeof(TagChangedMessageModel))]
    public partial class SourceGenerationContext : JsonSerializerContext;
}
