using System.Collections.Generic;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
///   An InstanceSpec is a SourceSpec that refers another SourceSpec and may apply a transform to it.
/// </summary>
public class InstanceSpec : SourceSpec
{
    private string _sourceId;
   
    private SourceSpec _instanceOf;

    /// <summary>
    ///   A reference to the SourceSpec that this InstanceSpec is an instance of.
    /// </summary>
    public SourceSpec InstanceOf
    {
        get => _instanceOf;
        set
        {
            _instanceOf = value;
            // Setting InstanceOf overwrites SourceId with the target's ID, or with null when the
            // target is null.
            _sourceId = _instanceOf?.ID; // we can still use the instanceOf property to set the id
        }
    }

    /// <summary>
    ///   The ID of the SourceSpec that this InstanceSpec is an instance of. This is a reference to the ID of another
    ///   SourceSpec. When encountered within Multi-source conversions, the ID must refer to a SourceSpec that is defined
    ///   in another "sources" section somewhere within the multi-source specification.
    /// </summary>
    public string SourceId
    {
        get => _sourceId;
        set => _sourceId = value;
    }

    /// <summary>
    /// The source format is unknown, generally depends on the instance of
    /// </summary>
    public override DataFormat SourceFormat => DataFormat.Unknown;

    /// <summary>
    ///   An array of references to user properties associated with an model instance.
    ///   The referents must refer to properties ids ("props:id==xxxxxxx") that actually exist in the root multi-source properties database
    /// </summary>
    public List<string> Properties { get; } = new();

    /// <inheritdoc />
    internal override JObject ToJSON()
    {
        var json = base.ToJSON();
        json["type"] = (int)DataSourceType.Instance;
        // Written from InstanceOf, not from SourceId, so InstanceOf must be set before
        // serialization.
        json["source-id"] = InstanceOf.ID;
        if (Properties.Count > 0)
        {
            // Add properties associated with this instance
            json["properties"] = Newtonsoft.Json.Linq.JArray.FromObject(Properties);
        }
        return json;
    }

    /// <inheritdoc />
    internal override void Validate(
        FullContext context, DataFormat targetFormat, bool isMulti, SourceSpecSet idSet
    )
    {
        base.Validate(context, targetFormat, isMulti, idSet);
        // Only file and multi-source targets are allowed; a null InstanceOf fails this check too.
        if (!(InstanceOf is FileSourceSpec || InstanceOf is MultiSourceSpec))
        {
            throw new InvalidInstanceSpecException(
                "Instance spec must represent an instance of a FileSourceSpec or a MultiSourceSpec."
            );
        }

        // This spec is registered before its target is visited.
        if (isMulti)
            if (!idSet.Add(this))
                throw new DuplicateIdException(
                    $"Duplicate id detected in multi-source conversion."
                );

        // If the target's ID is already registered, it must be the same object. Otherwise the
        // target is validated now in the same mode, which registers it.
        if (idSet.TryGetValue(InstanceOf, out var master))
        {
            if (ReferenceEquals(master,InstanceOf) == false)
            {
                throw new DuplicateIdException(
                    $"Duplicate id detected in multi-source conversion."
                );
            }
        }
        else
        {
            InstanceOf.Validate(context, targetFormat, isMulti, idSet);
        }

        // A fresh set is used for each validation.
        HashSet<InstanceSpec> visitedInstances = new HashSet<InstanceSpec>();
        FindCircularReference(visitedInstances);
        
        // Quick sanity check - make sure the property IDs are valid
        if(Properties.Count>0 && idSet.TopSpec != null)
        {
            foreach (string propertyId in Properties)
            {
                if (!idSet.TopSpec.Properties.Contains(propertyId))
                {
                    throw new PropertyDefinitionException($"Property id '{propertyId}' specified in instance spec not found in multi-source property database.");
                }
            }
        }
    }
    
    /// <summary>
    /// Depth-first walk along instance → multi-source → instance chains. The set holds only the
    /// current path, so a spec reached twice through separate branches is allowed; only one reached
    /// again on its own path throws. Only direct InstanceSpec children of a MultiSourceSpec are
    /// followed.
    /// </summary>
    private void FindCircularReference(HashSet<InstanceSpec> visitedInstances)
    {
        // If this object has already been visited, we've found a circular reference.
        if (!visitedInstances.Add(this))
        {
            throw new CircularReferenceException("Circular reference detected in multi-source conversion.");
        }
        if (InstanceOf is MultiSourceSpec multiSource)
        {   foreach (var source in multiSource.Sources)
            {
                if(source is InstanceSpec instance)
                {
                    instance.FindCircularReference(visitedInstances);
                }
            }
        }
        // Removed on the way back so sibling branches start from the same path.
        visitedInstances.Remove(this);
    }
}
