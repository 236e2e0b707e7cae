using System.Collections.Generic;
using System.Linq;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;
using Autodesk.GeometryUtilities.ConversionAPI.Properties;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
///   The MultiSourceSpec specifies Multi-Source Conversions (combining results from "one or more"
///   sources into a single output). It is commonly used to turn multiple sources into a Smart Model (SMB) file but may
///   be used to create larger raw CAD files as well.
/// </summary>
public class MultiSourceSpec : SourceSpec
{
    /// <summary>
    /// Never null: the setter replaces null with an empty list.
    /// </summary>
    private List<SourceSpec> _sources = new();

    /// <summary>
    ///   A MULTI-SOURCE conversion allows for the conversion of dynamic scene description consisting of multiple
    ///   file and geometric instances into a single file. This is particularly useful for converting file sources into
    ///   "Smart Model Based (SMB)".
    /// </summary>
    /// <seealso cref="SourceSpec" />
    public MultiSourceSpec()
    {
    }

    /// <summary>
    ///   Once a multi-source spec has been translated into a JSON file once,
    ///   the name of the JSON file will be stored here so that it can be reused multiple times.
    /// </summary>
    internal string? TempJSONFilePath { get; set; }

    /// <summary>
    ///   An Array of const references to other source specs. The contents of this Sources element may either be embedded
    ///   source specs  (e.g. a file source or an instance spec) or may reference other sources defined elsewhere in the
    ///   specification.
    /// </summary>
    public List<SourceSpec> Sources
    {
        get => _sources;
        set => _sources = value ?? new List<SourceSpec>();
    }

    /// <inheritdoc />
    internal override JObject ToJSON()
    {
        var json = base.ToJSON();
        json["type"] = (int)DataSourceType.MultiSource;
        // Only child IDs are written; null children are skipped. The children themselves are
        // serialized as separate entries.
        List<string?> sourceIds = new ();
        foreach (var one in Sources)
        {
            if (one != null)
                sourceIds.Add(one.ID);
        }
        json["sources"] = Newtonsoft.Json.Linq.JArray.FromObject(sourceIds);
        // Omitted when empty.
        if (Properties.Count > 0)
        {
            // Add properties associated with this multi-source spec
            json["properties"] = Properties.ToJSON();
        }
        return json;
    }

    /// <summary>
    /// The data source format derived from the MultiSourceSpec-object
    /// </summary>
    public override DataFormat SourceFormat => DataFormat.MULTI;

    /// <summary>
    ///   The properties associated with the MULTI data source
    /// </summary>
    public PropertyDatabase Properties { get; } = new();

    /// <inheritdoc />
    internal override void Validate(
        FullContext context, DataFormat targetFormat, bool isMulti, SourceSpecSet idSet
    )
    {
        base.Validate(context, targetFormat, isMulti, idSet);
        // This format check runs even when the context already holds MultiSourceJson.
        if (!SourceFormat.SupportsConversionTo(targetFormat))
            throw new UnsupportedConversionException(
                $"Multi-source conversion to {targetFormat} are not supported."
            );
        // When MultiSourceJson is already set, all structural checks below are skipped: sources,
        // units, ID registration, children and properties.
        if(string.IsNullOrEmpty(context.MultiSourceJson))
        {
            if (Sources.Count == 0)
                throw new SourceDataException("No sources give in multi-source spec.");

            // Units are required only on the top-level spec (isMulti false); nested multi-source
            // specs may leave them undefined.
            if (!isMulti && LengthUnits == UnitType.Undefined)
                throw new UnitsException("LengthUnits is required in multi-source spec.");

            // Registered before the children, so a child that leads back to this spec hits the
            // duplicate check.
            if (!idSet.Add(this))
                throw new DuplicateIdException(
                    "Duplicate id or circular reference detected in multi-source conversion."
                );

            foreach (var source in Sources)
            {
                // File sources must be wrapped, e.g. in an InstanceSpec. Every child is validated
                // with isMulti = true.
                if (source is FileSourceSpec)
                {
                    throw new InvalidMultiSourceSpecException(
                        "File source specs cannot be added at the top level of a multi-source spec."
                    );
                }

                source.Validate(context, targetFormat, true, idSet);
            }

            // Properties are allowed only on the top-level spec; a nested spec with properties
            // throws.
            if (Properties.Count > 0)
            {
                if (isMulti)
                {
                    throw new PropertiesDataException(
                        "Only the top most multi-source spec may contain a properties database."
                    );
                }
                Properties.Validate();
            }
        }
    }
}
