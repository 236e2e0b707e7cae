/*
 * Describes an in-memory geometry object as a conversion source, reporting Mesh as its format only
 * when the geometry is a Mesh and Unknown otherwise. ToJSON embeds the geometry itself in the
 * entry. In single-source conversions, Validate accepts only a Mesh with a supported target
 * format. Inside a multi-source conversion it skips those checks and registers the spec in the
 * shared ID set, rejecting duplicates.
 */
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO;
using Autodesk.GeometryUtilities.MeshAPI;
using Newtonsoft.Json.Linq;
using Exceptions = Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
/// GeometrySourceSpec defines geometry data as the source for conversion.
/// </summary>
public class GeometrySourceSpec : SourceSpec
{
    /// <summary>
    /// Geometry data source
    /// </summary>
    public PrimitivesAPI.Geometry? GeometryData { get; set; }
    
    /// <inheritdoc />
    public override DataFormat SourceFormat => GeometryData is null
                                               ? DataFormat.Unknown
                                               : GeometryData switch
                                               {
                                                   Mesh => DataFormat.Mesh,
                                                   _ => DataFormat.Unknown
                                               };

    /// <inheritdoc />
    internal override JObject ToJSON()
    {
        // The changer is held by a using declaration, so it stays alive across the serialization
        // below and is disposed when the method returns.
        using var disposer = new APSJSONFormatChanger();
        var json = base.ToJSON();
        json["type"] = (int)DataSourceType.GeometryData;
        // When the conversion yields null, the entry is written without a primitive-geometry key.
        var source = ObjectFactory.ToIOObject(GeometryData);
        if (source is not null)
        {
            // The type tag is the lower-cased runtime class name, so a Mesh is tagged "mesh".
            json["primitive-geometry"] = new JObject
            {
                ["type"] = GeometryData.GetType().Name.ToLower(),
                ["geometry"] = source.ToJSON(false)
            };
        }
        return json;
    }

    /// <inheritdoc />
    internal override void Validate(
        FullContext context, DataFormat targetFormat, bool isMulti, SourceSpecSet idSet
    )
    {
        base.Validate(context, targetFormat, isMulti, idSet);
        if (GeometryData is null)
            throw new Exceptions.SourceDataException("No geometry data specified in the geometry source spec.");
        
        // Outside multi-source, a non-Mesh would report Unknown as its format, so it is rejected
        // before the format check.
        if (!isMulti)
        {
            if (GeometryData is not Mesh)
                throw new Exceptions.SourceDataException(
                    "For single geometry based conversions, the geometry data must be a Mesh."
                );

            if (SourceFormat.SupportsConversionTo(targetFormat) == false)
            {
                throw new UnsupportedConversionException(
                    $"Geometry conversion from {SourceFormat} to {targetFormat} are not supported."
                );
            }
        }
        if (isMulti)
        {
            if (!idSet.Add(this))
                throw new DuplicateIdException(
                    $"Duplicate id or circular reference detected in multi-source conversion."
                );
        }

    }
}
