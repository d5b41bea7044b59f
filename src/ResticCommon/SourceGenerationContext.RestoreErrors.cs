/*
 * Supplies System.Text.Json source-generated metadata for the restore error and status models, so
 * they can be read and written without reflection-based member discovery. Each Create_ method
 * either takes type info from a converter registered on the options at runtime, or builds object
 * metadata whose property list comes lazily from a matching PropInit method. The PropInit methods
 * give each property its JSON key, accessors, null-skipping rule and extension-data role. Both
 * create paths end by stamping this context as the originating resolver before the info is
 * returned, and the public properties keep the resolved info in their backing fields.
 */
#pragma warning disable CS8618, CS9264, IDE1006

namespace ResticCommon;

public partial class SourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreOperationErrorModel> RestoreOperationErrorModel => _RestoreOperationErrorModel ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreOperationErrorModel>)Options.GetTypeInfo(typeof(global::ResticCommon.Models.RestoreOperationErrorModel));

    /// <summary>
    /// Builds the type info for RestoreOperationErrorModel from the options it is given; the
    /// property descriptors are not built here but deferred to RestoreOperationErrorModelPropInit
    /// through the PropertyMetadataInitializer lambda.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreOperationErrorModel> Create_RestoreOperationErrorModel(global::System.Text.Json.JsonSerializerOptions options)
    {
        // If the options hold a custom converter for this type, the helper returns type info for
        // that converter and the generated object contract below is skipped; only
        // OriginatingResolver is still set on that result.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ResticCommon.Models.RestoreOperationErrorModel>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreOperationErrorModel> jsonTypeInfo))
        {
            // Deserialization uses parameterless construction: ObjectCreator creates the model and
            // properties are then assigned through their setters, since no parameterized
            // constructor or constructor parameter metadata is supplied. SerializeHandler is null,
            // so writing goes through the metadata-driven path over the property list rather than
            // a generated fast-path writer.
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ResticCommon.Models.RestoreOperationErrorModel> objectInfo = new()
            {
                ObjectCreator = static () => new global::ResticCommon.Models.RestoreOperationErrorModel(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => RestoreOperationErrorModelPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreOperationErrorModel).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = null
            };

            // The PropertyMetadataInitializer lambda captures the same options passed here, so the
            // property descriptors are built against the options this type info belongs to.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ResticCommon.Models.RestoreOperationErrorModel>(options, objectInfo);
            // Null means no per-type override, so number handling follows whatever the options
            // specify.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both branches, so converter-backed and generated infos alike report this context
        // as their source.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Returns the two property descriptors for RestoreOperationErrorModel, built with the caller's
    /// options so converters for string and for the dictionary are resolved from those same
    /// options.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RestoreOperationErrorModelPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // The length is fixed to the number of descriptors assigned below; adding a property means
        // growing this array and filling the new slot, or a null entry would remain.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

        // Message maps to the JSON key "message"; with WhenWritingNull a null Message is left out
        // when writing, while a JSON null on read still reaches the setter, where the
        // null-forgiving operator only silences the compiler. A key spelled "Message" is not
        // matched unless the options enable case-insensitive property matching.
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ResticCommon.Models.RestoreOperationErrorModel),
            Converter = null,
            Getter = static obj => ((global::ResticCommon.Models.RestoreOperationErrorModel)obj).Message,
            Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreOperationErrorModel)obj).Message = value!,
            IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Message",
            JsonPropertyName = "message",
            AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreOperationErrorModel).GetProperty("Message", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // Worked example: reading {"message":"x","code":3} sets Message to "x", and the unmatched
        // "code" key is routed to the extension-data property described next.
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);

        // ExtensionData is flagged IsExtensionData and has no JSON name, so it never appears as a
        // key of its own; on read it collects keys that match no other property as JsonElement
        // values, and on write its entries are emitted as top-level keys of the same object.
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ResticCommon.Models.RestoreOperationErrorModel),
            Converter = null,
            Getter = static obj => ((global::ResticCommon.Models.RestoreOperationErrorModel)obj).ExtensionData,
            Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreOperationErrorModel)obj).ExtensionData = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = true,
            NumberHandling = null,
            PropertyName = "ExtensionData",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreOperationErrorModel).GetProperty("ExtensionData", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public, binder: null, returnType: typeof(global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // In the example above the dictionary ends up holding one entry, "code", whose JsonElement
        // contains the number 3.
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>?>(options, info1);

        return properties;
    }

    /// <summary>
    /// Describes RestoreErrorMessageModel's four properties: a nested error object, two strings and
    /// an extension-data bag. The nested Error value is read and written through the type info for
    /// RestoreOperationErrorModel resolved from the same options, so its own "message" key and
    /// extension data follow the rules set above.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RestoreErrorMessageModelPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // Four slots, one per descriptor below; the count must stay in step with the descriptors
        // that are filled in.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

        // Error holds a nested RestoreOperationErrorModel under the key "error" and is omitted on
        // write when null. For example, {"error":{"message":"m"},"item":"f"} yields Error.Message
        // "m" and Item "f", while During keeps its default because no "during" key is present.
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ResticCommon.Models.RestoreOperationErrorModel?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ResticCommon.Models.RestoreErrorMessageModel),
            Converter = null,
            Getter = static obj => ((global::ResticCommon.Models.RestoreErrorMessageModel)obj).Error,
            Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreErrorMessageModel)obj).Error = value!,
            IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Error",
            JsonPropertyName = "error",
            AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreErrorMessageModel).GetProperty("Error", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public, binder: null, returnType: typeof(global::ResticCommon.Models.RestoreOperationErrorModel), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::ResticCommon.Models.RestoreOperationErrorModel?>(options, info0);

        // During maps to the key "during" and, like Item below, is a string left out on write when
        // null.
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ResticCommon.Models.RestoreErrorMessageModel),
            Converter = null,
            Getter = static obj => ((global::ResticCommon.Models.RestoreErrorMessageModel)obj).During,
            Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreErrorMessageModel)obj).During = value!,
            IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "During",
            JsonPropertyName = "during",
            AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreErrorMessageModel).GetProperty("During", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);

        // Item maps to the key "item"; a JSON null on read assigns null despite the null-forgiving
        // operator in the setter.
        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ResticCommon.Models.RestoreErrorMessageModel),
            Converter = null,
            Getter = static obj => ((global::ResticCommon.Models.RestoreErrorMessageModel)obj).Item,
            Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreErrorMessageModel)obj).Item = value!,
            IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Item",
            JsonPropertyName = "item",
            AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreErrorMessageModel).GetProperty("Item", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);

        // This is a second extension bag at the outer level: unmatched keys beside "error",
        // "during" and "item" land here, while unmatched keys inside the "error" object go to the
        // nested model's ExtensionData instead.
        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ResticCommon.Models.RestoreErrorMessageModel),
            Converter = null,
            Getter = static obj => ((global::ResticCommon.Models.RestoreErrorMessageModel)obj).ExtensionData,
            Setter = static (obj, value) => ((global::ResticCommon.Models.RestoreErrorMessageModel)obj).ExtensionData = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = true,
            NumberHandling = null,
            PropertyName = "ExtensionData",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreErrorMessageModel).GetProperty("ExtensionData", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public, binder: null, returnType: typeof(global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // Filling slot 3 completes the array, so all four entries are non-null when it is
        // returned.
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>?>(options, info3);

        return properties;
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreStatusModel> RestoreStatusModel => _RestoreStatusModel ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreStatusModel>)Options.GetTypeInfo(typeof(global::ResticCommon.Models.RestoreStatusModel));

    /// <summary>
    /// Follows the same sequence as Create_RestoreOperationErrorModel for RestoreStatusModel, with
    /// its property descriptors deferred to RestoreStatusModelPropInit until they are first needed.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreStatusModel> Create_RestoreStatusModel(global::System.Text.Json.JsonSerializerOptions options)
    {
        // As with the error model, a converter registered on the options for RestoreStatusModel
        // takes precedence, and the object contract below is then never built.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ResticCommon.Models.RestoreStatusModel>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ResticCommon.Models.RestoreStatusModel> jsonTypeInfo))
        {
            // Unlike the error model, a SerializeHandler is supplied here, so serialization can
            // use that generated fast-path writer when the options are compatible with it instead
            // of walking the property metadata; deserialization still relies on ObjectCreator and
            // the property setters.
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ResticCommon.Models.RestoreStatusModel> objectInfo = new()
            {
                ObjectCreator = static () => new global::ResticCommon.Models.RestoreStatusModel(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => RestoreStatusModelPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::ResticCommon.Models.RestoreStatusModel).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = RestoreStatusModelSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ResticCommon.Models.RestoreStatusModel>(options, objectInfo);
            // Null leaves number handling to the options, matching the error model.
            jsonTypeInfo.NumberHandling = null;
        }

        // Marks this context as the resolver that produced the info, on both the converter and
        // generated branches.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
