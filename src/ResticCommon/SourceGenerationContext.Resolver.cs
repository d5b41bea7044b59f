// The members of SourceGenerationContext that System.Text.Json's source generator would write and
// that the checked-in pieces (ForgetEntry.KeyModel, RestoreErrors, RestoreStatusSummary) do not
// hold; the generator is off for this project.
// The types with a Create_ method get their generated contract, every other type is resolved by
// reflection.

using ResticCommon.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace ResticCommon
{
    public partial class SourceGenerationContext
    {
        /// <summary>
        /// Serves as GeneratedSerializerOptions and as the template for Default, which is built on
        /// a copy made by the JsonSerializerOptions copy constructor; a context created with other
        /// options gets none of these settings unless the caller sets them on those options.
        /// </summary>
        private static readonly JsonSerializerOptions s_defaultOptions = new()
        {
            // restic prints struct_type last on ls lines, so a type discriminator may follow the
            // other properties.
            AllowOutOfOrderMetadataProperties = true,
        };

        /// <summary>
        /// Handles every type that IJsonTypeInfoResolver.GetTypeInfo does not match to a Create_
        /// method, building its contract by reflection over the type's properties and attributes.
        /// </summary>
        private static readonly DefaultJsonTypeInfoResolver s_reflectionResolver = new();

        /// <summary>
        /// Names encoded once for the serialize handlers in this class, so each write copies
        /// ready-escaped UTF-8 instead of escaping the text again; NodeModelSerializeHandler uses
        /// the name, type, path, size and mtime entries.
        /// </summary>
        private static readonly JsonEncodedText PropName_tags = JsonEncodedText.Encode("tags");
        private static readonly JsonEncodedText PropName_host = JsonEncodedText.Encode("host");
        private static readonly JsonEncodedText PropName_paths = JsonEncodedText.Encode("paths");
        private static readonly JsonEncodedText PropName_keep = JsonEncodedText.Encode("keep");
        private static readonly JsonEncodedText PropName_remove = JsonEncodedText.Encode("remove");
        private static readonly JsonEncodedText PropName_total_files = JsonEncodedText.Encode("total_files");
        private static readonly JsonEncodedText PropName_files_restored = JsonEncodedText.Encode("files_restored");
        private static readonly JsonEncodedText PropName_total_bytes = JsonEncodedText.Encode("total_bytes");
        private static readonly JsonEncodedText PropName_bytes_restored = JsonEncodedText.Encode("bytes_restored");
        private static readonly JsonEncodedText PropName_percent_done = JsonEncodedText.Encode("percent_done");
        private static readonly JsonEncodedText PropName_seconds_elapsed = JsonEncodedText.Encode("seconds_elapsed");
        private static readonly JsonEncodedText PropName_seconds_remaining = JsonEncodedText.Encode("seconds_remaining");
        private static readonly JsonEncodedText PropName_name = JsonEncodedText.Encode("name");
        private static readonly JsonEncodedText PropName_type = JsonEncodedText.Encode("type");
        private static readonly JsonEncodedText PropName_path = JsonEncodedText.Encode("path");
        private static readonly JsonEncodedText PropName_size = JsonEncodedText.Encode("size");
        private static readonly JsonEncodedText PropName_mtime = JsonEncodedText.Encode("mtime");

        /// <summary>
        /// Each field caches the JsonTypeInfo of its matching property below; null means not yet
        /// resolved, and ??= fills it on first access, so a context instance resolves each of these
        /// types through Options at most once per field.
        /// </summary>
        private JsonTypeInfo<KeyModel>? _KeyModel;
        private JsonTypeInfo<NodeModel>? _NodeModel;
        private JsonTypeInfo<RestoreOperationErrorModel>? _RestoreOperationErrorModel;
        private JsonTypeInfo<RestoreStatusModel>? _RestoreStatusModel;
        private JsonTypeInfo<RestoreSummaryModel>? _RestoreSummaryModel;
        private JsonTypeInfo<RestoreWarningMessageModel>? _RestoreWarningMessageModel;
        private JsonTypeInfo<StatsOnRawDataModel>? _StatsOnRawDataModel;
        private JsonTypeInfo<StatsOnRestoreSizeModel>? _StatsOnRestoreSizeModel;
        private JsonTypeInfo<StatsOnFilesByContentModel>? _StatsOnFilesByContentModel;
        private JsonTypeInfo<CheckMessageModel>? _CheckMessageModel;
        private JsonTypeInfo<SnapshotModel>? _SnapshotModel;
        private JsonTypeInfo<StructModel>? _StructModel;
        private JsonTypeInfo<FindFileModel>? _FindFileModel;
        private JsonTypeInfo<DiffMessageModel>? _DiffMessageModel;
        private JsonTypeInfo<DiffChangeModel>? _DiffChangeModel;
        private JsonTypeInfo<DiffStatisticsModel>? _DiffStatisticsModel;
        private JsonTypeInfo<BackupMessageModel>? _BackupMessageModel;
        private JsonTypeInfo<BackupStatusModel>? _BackupStatusModel;
        private JsonTypeInfo<BackupErrorMessageModel>? _BackupErrorMessageModel;
        private JsonTypeInfo<BackupWarningMessageModel>? _BackupWarningMessageModel;
        private JsonTypeInfo<BackupSummaryModel>? _BackupSummaryModel;
        private JsonTypeInfo<RestoreMessageModel>? _RestoreMessageModel;
        private JsonTypeInfo<CopyMessageModel>? _CopyMessageModel;
        private JsonTypeInfo<TagMessageModel>? _TagMessageModel;
        private JsonTypeInfo<List<ForgetEntry>>? _ListForgetEntry;
        private JsonTypeInfo<double?>? _NullableDouble;

        /// <summary>
        /// The default <see cref="JsonSerializerContext"/> instance.
        /// </summary>
        public static SourceGenerationContext Default { get; } = new SourceGenerationContext(new JsonSerializerOptions(s_defaultOptions));

        /// <summary>
        /// The source-generated options associated with this context.
        /// </summary>
        protected override JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Passes null options to the base JsonSerializerContext, unlike Default, which hands over
        /// a copy of s_defaultOptions.
        /// </summary>
        public SourceGenerationContext() : base(null)
        {
        }

        /// <summary>
        /// The base constructor binds the given options to this context as their TypeInfoResolver,
        /// so the Options.GetTypeInfo calls below come back into IJsonTypeInfoResolver.GetTypeInfo
        /// with those options.
        /// </summary>
        public SourceGenerationContext(JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// Each property resolves its type once through Options.GetTypeInfo, which asks this
        /// context's resolver and, for these types, falls through to the reflection resolver; the
        /// result is cast to the typed JsonTypeInfo and kept in its field. For example, the first
        /// read of SnapshotModel resolves and stores the contract, and every later read returns the
        /// stored field without calling Options again.
        /// </summary>
        public JsonTypeInfo<StatsOnRawDataModel> StatsOnRawDataModel => _StatsOnRawDataModel ??= (JsonTypeInfo<StatsOnRawDataModel>)Options.GetTypeInfo(typeof(StatsOnRawDataModel));
        public JsonTypeInfo<StatsOnRestoreSizeModel> StatsOnRestoreSizeModel => _StatsOnRestoreSizeModel ??= (JsonTypeInfo<StatsOnRestoreSizeModel>)Options.GetTypeInfo(typeof(StatsOnRestoreSizeModel));
        public JsonTypeInfo<StatsOnFilesByContentModel> StatsOnFilesByContentModel => _StatsOnFilesByContentModel ??= (JsonTypeInfo<StatsOnFilesByContentModel>)Options.GetTypeInfo(typeof(StatsOnFilesByContentModel));
        public JsonTypeInfo<CheckMessageModel> CheckMessageModel => _CheckMessageModel ??= (JsonTypeInfo<CheckMessageModel>)Options.GetTypeInfo(typeof(CheckMessageModel));
        public JsonTypeInfo<SnapshotModel> SnapshotModel => _SnapshotModel ??= (JsonTypeInfo<SnapshotModel>)Options.GetTypeInfo(typeof(SnapshotModel));
        public JsonTypeInfo<StructModel> StructModel => _StructModel ??= (JsonTypeInfo<StructModel>)Options.GetTypeInfo(typeof(StructModel));
        public JsonTypeInfo<FindFileModel> FindFileModel => _FindFileModel ??= (JsonTypeInfo<FindFileModel>)Options.GetTypeInfo(typeof(FindFileModel));
        public JsonTypeInfo<DiffMessageModel> DiffMessageModel => _DiffMessageModel ??= (JsonTypeInfo<DiffMessageModel>)Options.GetTypeInfo(typeof(DiffMessageModel));
        public JsonTypeInfo<DiffChangeModel> DiffChangeModel => _DiffChangeModel ??= (JsonTypeInfo<DiffChangeModel>)Options.GetTypeInfo(typeof(DiffChangeModel));
        public JsonTypeInfo<DiffStatisticsModel> DiffStatisticsModel => _DiffStatisticsModel ??= (JsonTypeInfo<DiffStatisticsModel>)Options.GetTypeInfo(typeof(DiffStatisticsModel));
        public JsonTypeInfo<BackupMessageModel> BackupMessageModel => _BackupMessageModel ??= (JsonTypeInfo<BackupMessageModel>)Options.GetTypeInfo(typeof(BackupMessageModel));
        public JsonTypeInfo<BackupStatusModel> BackupStatusModel => _BackupStatusModel ??= (JsonTypeInfo<BackupStatusModel>)Options.GetTypeInfo(typeof(BackupStatusModel));
        public JsonTypeInfo<BackupErrorMessageModel> BackupErrorMessageModel => _BackupErrorMessageModel ??= (JsonTypeInfo<BackupErrorMessageModel>)Options.GetTypeInfo(typeof(BackupErrorMessageModel));
        public JsonTypeInfo<BackupWarningMessageModel> BackupWarningMessageModel => _BackupWarningMessageModel ??= (JsonTypeInfo<BackupWarningMessageModel>)Options.GetTypeInfo(typeof(BackupWarningMessageModel));
        public JsonTypeInfo<BackupSummaryModel> BackupSummaryModel => _BackupSummaryModel ??= (JsonTypeInfo<BackupSummaryModel>)Options.GetTypeInfo(typeof(BackupSummaryModel));
        public JsonTypeInfo<RestoreMessageModel> RestoreMessageModel => _RestoreMessageModel ??= (JsonTypeInfo<RestoreMessageModel>)Options.GetTypeInfo(typeof(RestoreMessageModel));
        public JsonTypeInfo<CopyMessageModel> CopyMessageModel => _CopyMessageModel ??= (JsonTypeInfo<CopyMessageModel>)Options.GetTypeInfo(typeof(CopyMessageModel));
        public JsonTypeInfo<TagMessageModel> TagMessageModel => _TagMessageModel ??= (JsonTypeInfo<TagMessageModel>)Options.GetTypeInfo(typeof(TagMessageModel));
        /// <summary>
        /// The list itself is resolved by reflection, and its ForgetEntry elements are then
        /// resolved by a separate call that takes the Create_ForgetEntry branch.
        /// </summary>
        public JsonTypeInfo<List<ForgetEntry>> ListForgetEntry => _ListForgetEntry ??= (JsonTypeInfo<List<ForgetEntry>>)Options.GetTypeInfo(typeof(List<ForgetEntry>));
        /// <summary>
        /// Reading a JSON null with this contract gives a null double? rather than 0.
        /// </summary>
        public JsonTypeInfo<double?> NullableDouble => _NullableDouble ??= (JsonTypeInfo<double?>)Options.GetTypeInfo(typeof(double?));

        /// <inheritdoc/>
        public override JsonTypeInfo? GetTypeInfo(Type type)
        {
            // TryGetTypeInfo makes a type the options cannot resolve give null instead of an
            // exception; the options cache what they resolve, so repeated calls for one type reuse
            // one contract.
            Options.TryGetTypeInfo(type, out JsonTypeInfo? typeInfo);
            return typeInfo;
        }

        /// <summary>
        /// Called by the bound options with the options being resolved for; each test compares the
        /// exact Type, so a type derived from one of these models does not match and goes to the
        /// reflection resolver. For example, asking for NodeModel returns the contract from
        /// Create_NodeModel, while asking for SnapshotModel falls through to the last line.
        /// </summary>
        JsonTypeInfo? IJsonTypeInfoResolver.GetTypeInfo(Type type, JsonSerializerOptions options)
        {
            if (type == typeof(ForgetEntry))
            {
                return Create_ForgetEntry(options);
            }
            if (type == typeof(KeyModel))
            {
                return Create_KeyModel(options);
            }
            if (type == typeof(NodeModel))
            {
                return Create_NodeModel(options);
            }
            if (type == typeof(RestoreOperationErrorModel))
            {
                return Create_RestoreOperationErrorModel(options);
            }
            if (type == typeof(RestoreErrorMessageModel))
            {
                return Create_RestoreErrorMessageModel(options);
            }
            if (type == typeof(RestoreStatusModel))
            {
                return Create_RestoreStatusModel(options);
            }
            if (type == typeof(RestoreSummaryModel))
            {
                return Create_RestoreSummaryModel(options);
            }
            // Every type not matched above, including collections and the base message models,
            // gets a reflection-built contract.
            return s_reflectionResolver.GetTypeInfo(type, options);
        }

        /// <summary>
        /// Lets a converter added to options.Converters at run time take precedence over the
        /// contract built by a Create_ method: the list is scanned in order and the first converter
        /// whose CanConvert accepts the type is wrapped as value metadata. Null entries are skipped
        /// by the ?. test, and validateCanConvert is false because CanConvert has just returned
        /// true.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            foreach (JsonConverter? converter in options.Converters)
            {
                if (converter?.CanConvert(typeof(TJsonMetadataType)) == true)
                {
                    // CreateValueInfo wraps the converter as the whole contract, so no property
                    // metadata is built and the converter alone reads and writes the value.
                    jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, ExpandConverter(typeof(TJsonMetadataType), converter, options, validateCanConvert: false));
                    return true;
                }
            }

            jsonTypeInfo = null;
            return false;
        }

        /// <summary>
        /// A JsonConverterFactory is asked for the concrete converter for the type; a factory that
        /// returns null or yet another factory ends in InvalidOperationException, and a plain
        /// converter is returned unchanged.
        /// </summary>
        private static JsonConverter ExpandConverter(Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true)
        {
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new InvalidOperationException($"The converter '{converter.GetType()}' is not compatible with the type '{type}'.");
            }

            if (converter is JsonConverterFactory factory)
            {
                // The factory receives the same options, so the converter it makes can resolve
                // nested types through them.
                converter = factory.CreateConverter(type, options);
                if (converter is null or JsonConverterFactory)
                {
                    throw new InvalidOperationException($"The converter '{factory.GetType()}' cannot return null or a JsonConverterFactory instance.");
                }
            }

            return converter;
        }

        /// <summary>
        /// Writes null for a null array, otherwise one JSON string per element; a null element is
        /// written by WriteStringValue as JSON null, so ["a", null] becomes ["a",null].
        /// </summary>
        private void StringArraySerializeHandler(Utf8JsonWriter writer, string[]? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            // An empty array writes just the brackets, [].
            foreach (string item in value)
            {
                writer.WriteStringValue(item);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Each element goes through the SnapshotModel property, so the first call resolves and
        /// caches that contract, and the elements are written by whatever converter it holds.
        /// </summary>
        private void SnapshotModelArraySerializeHandler(Utf8JsonWriter writer, global::ResticCommon.Models.SnapshotModel[]? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::ResticCommon.Models.SnapshotModel item in value)
            {
                JsonSerializer.Serialize(writer, item, SnapshotModel);
            }
            writer.WriteEndArray();
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreErrorMessageModel> Create_RestoreErrorMessageModel(global::System.Text.Json.JsonSerializerOptions options)
        {
            // If a runtime converter claims the type it is used as is; otherwise an object
            // contract is built below, and in both cases OriginatingResolver is then set to this
            // context.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ResticCommon.Models.RestoreErrorMessageModel>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreErrorMessageModel> jsonTypeInfo))
            {
                // The contract creates instances with the parameterless constructor and gets its
                // properties from RestoreErrorMessageModelPropInit, called lazily with the options
                // captured here rather than the context argument the initializer receives; with
                // SerializeHandler null, writing goes through the property metadata and not a fast
                // path.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ResticCommon.Models.RestoreErrorMessageModel> objectInfo = new()
                {
                    ObjectCreator = static () => new global::ResticCommon.Models.RestoreErrorMessageModel(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => RestoreErrorMessageModelPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreErrorMessageModel).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ResticCommon.Models.RestoreErrorMessageModel>(options, objectInfo);
                // Null NumberHandling leaves number handling to the options.
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the five NodeModel property contracts in a fixed order, mapping Name, Type, Path,
        /// Size and Mtime to the lowercase JSON names name, type, path, size and mtime. Getters and
        /// setters are direct casts and property accesses, so no reflection runs per value;
        /// reflection runs only in AttributeProviderFactory when attributes are asked for.
        /// Converter is null in each, so the options supply the converter for string, long and
        /// DateTimeOffset.
        /// </summary>
        private static JsonPropertyInfo[] NodeModelPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            JsonPropertyInfoValues<string> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.NodeModel),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.NodeModel)obj).Name,
                Setter = static (obj, value) => ((global::ResticCommon.Models.NodeModel)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.NodeModel).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(string), global::System.Type.EmptyTypes, null),
            };

            // CreatePropertyInfo binds info0 to the options, so its string converter comes from
            // them; slots 1 to 4 follow the same pattern.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            JsonPropertyInfoValues<string> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.NodeModel),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.NodeModel)obj).Type,
                Setter = static (obj, value) => ((global::ResticCommon.Models.NodeModel)obj).Type = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Type",
                JsonPropertyName = "type",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.NodeModel).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            JsonPropertyInfoValues<string> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.NodeModel),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.NodeModel)obj).Path,
                Setter = static (obj, value) => ((global::ResticCommon.Models.NodeModel)obj).Path = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Path",
                JsonPropertyName = "path",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.NodeModel).GetProperty("Path", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(string), global::System.Type.EmptyTypes, null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            // Size is a long, so a size above int.MaxValue such as 3000000000 still reads without
            // overflow; with the default number handling a JSON string in its place fails to
            // convert.
            JsonPropertyInfoValues<long> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.NodeModel),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.NodeModel)obj).Size,
                Setter = static (obj, value) => ((global::ResticCommon.Models.NodeModel)obj).Size = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Size",
                JsonPropertyName = "size",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.NodeModel).GetProperty("Size", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(long), global::System.Type.EmptyTypes, null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo<long>(options, info3);

            // Mtime uses the options' DateTimeOffset converter, which reads ISO 8601 text and
            // keeps the offset given in the JSON.
            JsonPropertyInfoValues<global::System.DateTimeOffset> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ResticCommon.Models.NodeModel),
                Converter = null,
                Getter = static obj => ((global::ResticCommon.Models.NodeModel)obj).Mtime,
                Setter = static (obj, value) => ((global::ResticCommon.Models.NodeModel)obj).Mtime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Mtime",
                JsonPropertyName = "mtime",
                AttributeProviderFactory = () => typeof(global::ResticCommon.Models.NodeModel).GetProperty("Mtime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.DefaultBinder, typeof(global::System.DateTimeOffset), global::System.Type.EmptyTypes, null),
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info4);

            return properties;
        }

        /// <summary>
        /// Writes a NodeModel straight to the writer in the same order and with the same JSON names
        /// as NodeModelPropInit, using the pre-encoded names; a null model becomes JSON null.
        /// </summary>
        private void NodeModelSerializeHandler(Utf8JsonWriter writer, global::ResticCommon.Models.NodeModel? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_name, value.Name);
            // WriteString writes JSON null for a null Name, Type or Path, so a non-null model
            // always yields all five properties.
            writer.WriteString(PropName_type, value.Type);
            writer.WriteString(PropName_path, value.Path);
            writer.WriteNumber(PropName_size, value.Size);
            // WriteString with a DateTimeOffset writes ISO 8601 text including the offset, which
            // the Mtime contract above reads back.
            writer.WriteString(PropName_mtime, value.Mtime);

            writer.WriteEndObject();
        }
    }
}
