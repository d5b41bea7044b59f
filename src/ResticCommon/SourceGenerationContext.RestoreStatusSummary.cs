/*
 * Supplies System.Text.Json metadata and write routines for the restore status and restore summary
 * models from ResticCommon.Models, as members of the SourceGenerationContext resolver. For each
 * model, a property initializer describes every serialized property: its C# name, its snake_case
 * JSON name, its type, and static getter and setter delegates that let the serializer read and
 * fill instances. Next to each initializer, a serialize handler writes the same model straight to
 * a Utf8JsonWriter in a fixed field order. It uses the shared PropName_ name fields and the
 * NullableDouble type info for the nullable seconds values. Create_RestoreSummaryModel joins the
 * summary initializer and handler into one JsonTypeInfo. The public RestoreSummaryModel and
 * RestoreWarningMessageModel properties fetch their type info through Options once and then cache
 * it.
 */
#pragma warning disable CS0162, CS0219, CS0414, CA1810, SA1129, SA1202, SA1205, SA1507, SA1649, SX1309, SX1309S, IDE0060

using ResticCommon.Models;
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace ResticCommon
{
  public partial class SourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
  {
    /// <summary>
    /// Builds the seven property descriptors for RestoreStatusModel from the options passed in,
    /// returning a new array on each call. Each entry pairs the C# property name with its
    /// snake_case JSON name, so the JSON key "total_files" maps to TotalFiles.
    /// </summary>
    private static JsonPropertyInfo[] RestoreStatusModelPropInit(JsonSerializerOptions options)
    {
      // The length 7 matches the slots filled below, indexes 0 through 6, so adding a property to
      // the model means growing this array and adding one more entry.
      var properties = new JsonPropertyInfo[7];
      // Every entry has the same shape. Getter and Setter cast the boxed object to
      // RestoreStatusModel, so they only work on that type. A null Converter and NumberHandling
      // leave the handling of long to the options. AttributeProviderFactory finds the property by
      // reflection, public or not, with the declared type and no index parameters.
      properties[0] = JsonMetadataServices.CreatePropertyInfo<long>(options, new JsonPropertyInfoValues<long>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreStatusModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreStatusModel)obj).TotalFiles,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreStatusModel)obj).TotalFiles = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "TotalFiles",
        JsonPropertyName = "total_files",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreStatusModel).GetProperty("TotalFiles", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
      });
      properties[1] = JsonMetadataServices.CreatePropertyInfo<long>(options, new JsonPropertyInfoValues<long>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreStatusModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreStatusModel)obj).FilesRestored,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreStatusModel)obj).FilesRestored = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "FilesRestored",
        JsonPropertyName = "files_restored",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreStatusModel).GetProperty("FilesRestored", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
      });
      properties[2] = JsonMetadataServices.CreatePropertyInfo<long>(options, new JsonPropertyInfoValues<long>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreStatusModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreStatusModel)obj).TotalBytes,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreStatusModel)obj).TotalBytes = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "TotalBytes",
        JsonPropertyName = "total_bytes",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreStatusModel).GetProperty("TotalBytes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
      });
      properties[3] = JsonMetadataServices.CreatePropertyInfo<long>(options, new JsonPropertyInfoValues<long>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreStatusModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreStatusModel)obj).BytesRestored,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreStatusModel)obj).BytesRestored = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "BytesRestored",
        JsonPropertyName = "bytes_restored",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreStatusModel).GetProperty("BytesRestored", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
      });
      // PercentDone is a plain double, so unlike the two seconds fields after it, it cannot hold
      // null.
      properties[4] = JsonMetadataServices.CreatePropertyInfo<double>(options, new JsonPropertyInfoValues<double>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreStatusModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreStatusModel)obj).PercentDone,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreStatusModel)obj).PercentDone = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "PercentDone",
        JsonPropertyName = "percent_done",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreStatusModel).GetProperty("PercentDone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
      });
      // SecondsElapsed and SecondsRemaining are double?, so the model can hold no value, and a
      // JSON null read into them leaves them null.
      properties[5] = JsonMetadataServices.CreatePropertyInfo<double?>(options, new JsonPropertyInfoValues<double?>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreStatusModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreStatusModel)obj).SecondsElapsed,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreStatusModel)obj).SecondsElapsed = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "SecondsElapsed",
        JsonPropertyName = "seconds_elapsed",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreStatusModel).GetProperty("SecondsElapsed", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
      });
      properties[6] = JsonMetadataServices.CreatePropertyInfo<double?>(options, new JsonPropertyInfoValues<double?>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreStatusModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreStatusModel)obj).SecondsRemaining,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreStatusModel)obj).SecondsRemaining = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "SecondsRemaining",
        JsonPropertyName = "seconds_remaining",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreStatusModel).GetProperty("SecondsRemaining", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
      });
      // The array order matches the order in which RestoreStatusModelSerializeHandler writes the
      // fields.
      return properties;
    }

    /// <summary>
    /// Writes a RestoreStatusModel directly, without consulting the property descriptors. For
    /// example, TotalFiles 10, FilesRestored 4, TotalBytes 2048, BytesRestored 512, PercentDone
    /// 0.25, SecondsElapsed 3.5 and SecondsRemaining null give
    /// {"total_files":10,"files_restored":4,"total_bytes":2048,"bytes_restored":512,"percent_done":0.25,"seconds_elapsed":3.5,"seconds_remaining":null}.
    /// </summary>
    private void RestoreStatusModelSerializeHandler(Utf8JsonWriter writer, global::ResticCommon.Models.RestoreStatusModel value)
    {
      // A null model becomes the JSON literal null rather than an empty object, and nothing else
      // is written for it.
      if (value is null)
      {
        writer.WriteNullValue();
        return;
      }

      // Fields are written in a fixed order here, whatever order the properties are declared in on
      // the model.
      writer.WriteStartObject();
      writer.WriteNumber(PropName_total_files, value.TotalFiles);
      writer.WriteNumber(PropName_files_restored, value.FilesRestored);
      writer.WriteNumber(PropName_total_bytes, value.TotalBytes);
      writer.WriteNumber(PropName_bytes_restored, value.BytesRestored);
      // Utf8JsonWriter.WriteNumber throws for NaN or infinite doubles, so PercentDone must be
      // finite when it reaches this handler.
      writer.WriteNumber(PropName_percent_done, value.PercentDone);
      // The name is written first and the value is then passed to the NullableDouble type info,
      // because WriteNumber has no overload for double?. That path writes the number, or null when
      // the value is absent, so the key is always present.
      writer.WritePropertyName(PropName_seconds_elapsed);
      JsonSerializer.Serialize(writer, value.SecondsElapsed, NullableDouble);
      // SecondsRemaining is handled the same way, so "seconds_remaining" appears even when there
      // is no estimate, carrying null.
      writer.WritePropertyName(PropName_seconds_remaining);
      JsonSerializer.Serialize(writer, value.SecondsRemaining, NullableDouble);
      // Closes the object opened by WriteStartObject; the two calls must stay paired or the writer
      // throws.
      writer.WriteEndObject();
    }

    /// <summary>
    /// Resolves the summary type info from Options on first access and stores it in
    /// _RestoreSummaryModel, so later reads return the cached instance without another lookup. The
    /// cast relies on Options returning info typed for RestoreSummaryModel.
    /// </summary>
    public JsonTypeInfo<global::ResticCommon.Models.RestoreSummaryModel> RestoreSummaryModel => _RestoreSummaryModel ??= (JsonTypeInfo<global::ResticCommon.Models.RestoreSummaryModel>)Options.GetTypeInfo(typeof(global::ResticCommon.Models.RestoreSummaryModel));

    /// <summary>
    /// Produces the JsonTypeInfo for RestoreSummaryModel bound to the given options, taking a
    /// runtime converter into account.
    /// </summary>
    private JsonTypeInfo<global::ResticCommon.Models.RestoreSummaryModel> Create_RestoreSummaryModel(JsonSerializerOptions options)
    {
      // When the options carry a converter for RestoreSummaryModel added at runtime, the info
      // built around that converter is used as is, and the object description below is skipped.
      if (!TryGetTypeInfoForRuntimeCustomConverter<global::ResticCommon.Models.RestoreSummaryModel>(options, out JsonTypeInfo<global::ResticCommon.Models.RestoreSummaryModel> jsonTypeInfo))
      {
        // Describes the model as an object built with its parameterless constructor, with
        // properties from RestoreSummaryModelPropInit. That initializer captures the options
        // argument and ignores the parameter it is handed, and the serializer calls it when it
        // needs the property list, not at this point.
        var objectInfo = new JsonObjectInfoValues<global::ResticCommon.Models.RestoreSummaryModel>
        {
          // Deserialization creates instances only through this constructor call, since no
          // parameterized constructor creator is given.
          ObjectCreator = static () => new global::ResticCommon.Models.RestoreSummaryModel(),
          ObjectWithParameterizedConstructorCreator = null,
          PropertyMetadataInitializer = _ => RestoreSummaryModelPropInit(options),
          ConstructorParameterMetadataInitializer = null,
          ConstructorAttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreSummaryModel).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
          SerializeHandler = RestoreSummaryModelSerializeHandler
        };

        // CreateObjectInfo combines the creator, the property initializer and SerializeHandler
        // into one JsonTypeInfo tied to these options.
        jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ResticCommon.Models.RestoreSummaryModel>(options, objectInfo);
        // Null sets no number handling for this type, leaving it to the setting on the options.
        jsonTypeInfo.NumberHandling = null;
      }

      // Both branches reach this line, so the returned info records this context as its resolver,
      // including in the runtime converter case.
      jsonTypeInfo.OriginatingResolver = this;
      return jsonTypeInfo;
    }

    /// <summary>
    /// Follows the same pattern as RestoreStatusModelPropInit, but with five properties. The
    /// summary has no PercentDone and no SecondsRemaining, so those keys are neither read into nor
    /// written from a RestoreSummaryModel.
    /// </summary>
    private static JsonPropertyInfo[] RestoreSummaryModelPropInit(JsonSerializerOptions options)
    {
      // The length 5 matches the entries at indexes 0 through 4 below.
      var properties = new JsonPropertyInfo[5];
      // As for the status model, the getter and setter cast to RestoreSummaryModel, and null
      // Converter and NumberHandling defer to the options.
      properties[0] = JsonMetadataServices.CreatePropertyInfo<long>(options, new JsonPropertyInfoValues<long>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreSummaryModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreSummaryModel)obj).TotalFiles,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreSummaryModel)obj).TotalFiles = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "TotalFiles",
        JsonPropertyName = "total_files",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreSummaryModel).GetProperty("TotalFiles", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
      });
      properties[1] = JsonMetadataServices.CreatePropertyInfo<long>(options, new JsonPropertyInfoValues<long>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreSummaryModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreSummaryModel)obj).FilesRestored,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreSummaryModel)obj).FilesRestored = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "FilesRestored",
        JsonPropertyName = "files_restored",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreSummaryModel).GetProperty("FilesRestored", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
      });
      properties[2] = JsonMetadataServices.CreatePropertyInfo<long>(options, new JsonPropertyInfoValues<long>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreSummaryModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreSummaryModel)obj).TotalBytes,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreSummaryModel)obj).TotalBytes = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "TotalBytes",
        JsonPropertyName = "total_bytes",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreSummaryModel).GetProperty("TotalBytes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
      });
      properties[3] = JsonMetadataServices.CreatePropertyInfo<long>(options, new JsonPropertyInfoValues<long>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreSummaryModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreSummaryModel)obj).BytesRestored,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreSummaryModel)obj).BytesRestored = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "BytesRestored",
        JsonPropertyName = "bytes_restored",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreSummaryModel).GetProperty("BytesRestored", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
      });
      // SecondsElapsed is the only nullable field in the summary, so it is the only one that can
      // come back as null.
      properties[4] = JsonMetadataServices.CreatePropertyInfo<double?>(options, new JsonPropertyInfoValues<double?>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::ResticCommon.Models.RestoreSummaryModel),
        Converter = null,
        Getter = static obj => ((global::ResticCommon.Models.RestoreSummaryModel)obj).SecondsElapsed,
        Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreSummaryModel)obj).SecondsElapsed = value,
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "SecondsElapsed",
        JsonPropertyName = "seconds_elapsed",
        AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreSummaryModel).GetProperty("SecondsElapsed", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
      });
      // The array order matches the write order in RestoreSummaryModelSerializeHandler.
      return properties;
    }

    /// <summary>
    /// Writes a RestoreSummaryModel directly in a fixed order. For example, TotalFiles 10,
    /// FilesRestored 10, TotalBytes 2048, BytesRestored 2048 and SecondsElapsed null give
    /// {"total_files":10,"files_restored":10,"total_bytes":2048,"bytes_restored":2048,"seconds_elapsed":null}.
    /// </summary>
    private void RestoreSummaryModelSerializeHandler(Utf8JsonWriter writer, global::ResticCommon.Models.RestoreSummaryModel value)
    {
      // As with the status handler, a null model is written as the JSON literal null.
      if (value is null)
      {
        writer.WriteNullValue();
        return;
      }

      // The four long fields go out through WriteNumber, which accepts any long value, so they
      // need no checks.
      writer.WriteStartObject();
      writer.WriteNumber(PropName_total_files, value.TotalFiles);
      writer.WriteNumber(PropName_files_restored, value.FilesRestored);
      writer.WriteNumber(PropName_total_bytes, value.TotalBytes);
      writer.WriteNumber(PropName_bytes_restored, value.BytesRestored);
      // The nullable SecondsElapsed goes through NullableDouble after its name, giving either a
      // number or null under that key.
      writer.WritePropertyName(PropName_seconds_elapsed);
      JsonSerializer.Serialize(writer, value.SecondsElapsed, NullableDouble);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Uses the same lazy caching as RestoreSummaryModel, backed by _RestoreWarningMessageModel: it
    /// is resolved through Options on first access and reused on later reads.
    /// </summary>
    public JsonTypeInfo<global::ResticCommon.Models.RestoreWarningMessageModel> RestoreWarningMessageModel => _RestoreWarningMessageModel ??= (JsonTypeInfo<global::ResticCommon.Models.RestoreWarningMessageModel>)Options.GetTypeInfo(typeof(global::ResticCommon.Models.RestoreWarningMessageModel));
  }
}
