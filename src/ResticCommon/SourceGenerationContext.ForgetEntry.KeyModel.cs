using ResticCommon.Models;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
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
    [GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.27113")]
    public partial class SourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
    private JsonTypeInfo<ResticCommon.Models.ForgetEntry> Create_ForgetEntry(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ResticCommon.Models.ForgetEntry>(options, out JsonTypeInfo<global::ResticCommon.Models.ForgetEntry> jsonTypeInfo))
        {
            JsonObjectInfoValues<global::ResticCommon.Models.ForgetEntry> objectInfo = new()
            {
                ObjectCreator = () => new global::ResticCommon.Models.ForgetEntry(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => ForgetEntryPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::ResticCommon.Models.ForgetEntry).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.EmptyTypes),
                SerializeHandler = ForgetEntrySerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ResticCommon.Models.ForgetEntry>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
        private static JsonPropertyInfo[] ForgetEntryPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            JsonPropertyInfoValues<global::System.String[]> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.ForgetEntry),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.ForgetEntry)obj).Tags,
                Setter = static (obj, value) => ((global::ResticCommon.Models.ForgetEntry)obj).Tags = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Tags",
                JsonPropertyName = "tags",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.ForgetEntry).GetProperty("Tags", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(global::System.String[]), global::System.Type.EmptyTypes, null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.String[]>(options, info0);

            JsonPropertyInfoValues<string> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.ForgetEntry),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.ForgetEntry)obj).Host,
                Setter = static (obj, value) => ((global::ResticCommon.Models.ForgetEntry)obj).Host = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Host",
                JsonPropertyName = "host",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.ForgetEntry).GetProperty("Host", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            JsonPropertyInfoValues<global::System.String[]> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.ForgetEntry),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.ForgetEntry)obj).Paths,
                Setter = static (obj, value) => ((global::ResticCommon.Models.ForgetEntry)obj).Paths = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Paths",
                JsonPropertyName = "paths",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.ForgetEntry).GetProperty("Paths", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(global::System.String[]), global::System.Type.EmptyTypes, null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo<global::System.String[]>(options, info2);

            JsonPropertyInfoValues<global::ResticCommon.Models.SnapshotModel[]> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.ForgetEntry),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.ForgetEntry)obj).Keep,
                Setter = static (obj, value) => ((global::ResticCommon.Models.ForgetEntry)obj).Keep = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Keep",
                JsonPropertyName = "keep",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.ForgetEntry).GetProperty("Keep", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(global::ResticCommon.Models.SnapshotModel[]), global::System.Type.EmptyTypes, null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo<global::ResticCommon.Models.SnapshotModel[]>(options, info3);

            JsonPropertyInfoValues<global::ResticCommon.Models.SnapshotModel[]> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.ForgetEntry),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.ForgetEntry)obj).Remove,
                Setter = static (obj, value) => ((global::ResticCommon.Models.ForgetEntry)obj).Remove = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Remove",
                JsonPropertyName = "remove",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.ForgetEntry).GetProperty("Remove", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(global::ResticCommon.Models.SnapshotModel[]), global::System.Type.EmptyTypes, null),
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo<global::ResticCommon.Models.SnapshotModel[]>(options, info4);

            return properties;
        }

        private void ForgetEntrySerializeHandler(Utf8JsonWriter writer, global::ResticCommon.Models.ForgetEntry? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_tags);
            StringArraySerializeHandler(writer, value.Tags);
            writer.WriteString(PropName_host, value.Host);
            writer.WritePropertyName(PropName_paths);
            StringArraySerializeHandler(writer, value.Paths);
            writer.WritePropertyName(PropName_keep);
            SnapshotModelArraySerializeHandler(writer, value.Keep);
            writer.WritePropertyName(PropName_remove);
            SnapshotModelArraySerializeHandler(writer, value.Remove);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source-generated JSON serialization contract for the <see cref="global::ResticCommon.Models.KeyModel" /> type.
        /// </summary>
        public JsonTypeInfo<global::ResticCommon.Models.KeyModel> KeyModel => _KeyModel ??= (JsonTypeInfo<global::ResticCommon.Models.KeyModel>)Options.GetTypeInfo(typeof(global::ResticCommon.Models.KeyModel));
        JsonTypeInfo<ResticCommon.Models.KeyModel> Create_KeyModel(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ResticCommon.Models.KeyModel>(options, out JsonTypeInfo<global::ResticCommon.Models.KeyModel> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::ResticCommon.Models.KeyModel> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ResticCommon.Models.KeyModel { Id = ((global::System.String)args[0]), UserName = ((global::System.String)args[1]) },
                    PropertyMetadataInitializer = _ => KeyModelPropInit(options),
                    ConstructorParameterMetadataInitializer = KeyModelCtorParamInit,
                    ConstructorAttributeProviderFactory = () => typeof(global::ResticCommon.Models.KeyModel).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.EmptyTypes),
                    SerializeHandler = null
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ResticCommon.Models.KeyModel>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] KeyModelPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            JsonPropertyInfoValues<global::System.String> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.KeyModel),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.KeyModel)obj).Id,
                Setter = static (obj, value) => ((global::ResticCommon.Models.KeyModel)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.KeyModel).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            JsonPropertyInfoValues<global::System.Boolean> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.KeyModel),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.KeyModel)obj).IsCurrent,
                Setter = static (obj, value) => ((global::ResticCommon.Models.KeyModel)obj).IsCurrent = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsCurrent",
                JsonPropertyName = "current",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.KeyModel).GetProperty("IsCurrent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(global::System.Boolean), global::System.Type.EmptyTypes, null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info1);

            JsonPropertyInfoValues<global::System.String> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.KeyModel),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.KeyModel)obj).UserName,
                Setter = static (obj, value) => ((global::ResticCommon.Models.KeyModel)obj).UserName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UserName",
                JsonPropertyName = "userName",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.KeyModel).GetProperty("UserName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info2);
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            JsonPropertyInfoValues<global::System.String> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.KeyModel),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.KeyModel)obj).HostName,
                Setter = static (obj, value) => ((global::ResticCommon.Models.KeyModel)obj).HostName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HostName",
                JsonPropertyName = "hostName",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.KeyModel).GetProperty("HostName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info3);

            JsonPropertyInfoValues<global::System.DateTimeOffset> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.KeyModel),
                Converter = (JsonConverter<global::System.DateTimeOffset>)ExpandConverter(typeof(global::System.DateTimeOffset), new CreatedJsonConverter(), options, true),
                Getter = static obj => ((global::ResticCommon.Models.KeyModel)obj).DateCreated,
                Setter = static (obj, value) => ((global::ResticCommon.Models.KeyModel)obj).DateCreated = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DateCreated",
                JsonPropertyName = "created",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.KeyModel).GetProperty("DateCreated", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(global::System.DateTimeOffset), global::System.Type.EmptyTypes, null),
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info4);

            return properties;
        }

        private static JsonParameterInfoValues[] KeyModelCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Id",
                ParameterType = typeof(global::System.String),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "UserName",
                ParameterType = typeof(global::System.String),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// Defines the source-generated JSON serialization contract for the <see cref="global::ResticCommon.Models.NodeModel" /> type.
        /// </summary>
        public JsonTypeInfo<global::ResticCommon.Models.NodeModel> NodeModel => _NodeModel ??= (JsonTypeInfo<global::ResticCommon.Models.NodeModel>)Options.GetTypeInfo(typeof(global::ResticCommon.Models.NodeModel));
        JsonTypeInfo<global::ResticCommon.Models.NodeModel> Create_NodeModel(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ResticCommon.Models.NodeModel>(options, out JsonTypeInfo<global::ResticCommon.Models.NodeModel> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::ResticCommon.Models.NodeModel> objectInfo = new()
                {
                    ObjectCreator = () => new global::ResticCommon.Models.NodeModel(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => NodeModelPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(global::ResticCommon.Models.NodeModel).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.EmptyTypes),
                    SerializeHandler = NodeModelSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ResticCommon.Models.NodeModel>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
