using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Wraps a Revit element id. Two ids are equal when their values are.
/// </summary>
internal class RevitElementId : IRevitElementId, IEquatable<IRevitElementId>
{
    /// <summary>
    ///     The native Revit element id.
    /// </summary>
    private readonly ElementId _elementId;

    public RevitElementId(ElementId elementId)
    {
        _elementId = elementId;
    }

    public RevitElementId(long value) : this(new ElementId(value))
    {
    }

    /// <summary>
    ///     Gets the value of the id.
    /// </summary>
    public long Value => _elementId.Value;

    public bool Equals(IRevitElementId other) => other != null && other.Value == Value;

    public override bool Equals(object obj) => Equals(obj as IRevitElementId);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => _elementId.ToString();

    /// <summary>
    ///     Gets the native Revit element id.
    /// </summary>
    public T GetNativeElement<T>()
    {
        return (T)(object)_elementId;
    }
}
