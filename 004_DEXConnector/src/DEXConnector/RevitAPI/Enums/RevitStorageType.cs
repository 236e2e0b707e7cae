/*
 * Tags the value type in group and group type parameter tuples.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum RevitStorageType
{
    None,
    Integer,
    Double,
    String,
    ElementId,
}
