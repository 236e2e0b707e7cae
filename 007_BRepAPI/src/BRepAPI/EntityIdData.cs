namespace Autodesk.GeometryUtilities.BRepAPI;

/// <summary>
/// A class for storing the Entity's ID attribute values.
/// </summary>
public class EntityIdData : IEquatable<EntityIdData>
{
    public EntityIdData(string name, string id)
    {
        Name = name;
        Id = id;
    }
    /// <summary>
    /// The value for the name attribute of an JtAttribute element. For example, this property is the "OCCType" string for an OCC shape.
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// The value for the id attribute of an JtAttribute element.
    /// </summary>
    public string Id { get; set; }

    public bool Equals(EntityIdData other)
    {
        if (other == null)
        {
            return false;
        }

        // Operator == is not overloaded, so this is a reference-equality shortcut.
        if (this == other)
        {
            return true;
        }

        // Strings are compared by ordinal value; two null Names or Ids compare equal.
        return (Id == other.Id) && (Name == other.Name);
    }

    public override bool Equals(Object obj)
    {
        EntityIdData other = obj as EntityIdData;
        if (other == null)
        {
            return false;
        }

        return Equals(other);
    }

    public override int GetHashCode()
    {
        // XOR makes a swapped Name and Id hash alike, and a null part contributes 0.
        return (Name == null ? 0 : Name.GetHashCode()) ^ (Id == null ? 0 : Id.GetHashCode());
    }
}
