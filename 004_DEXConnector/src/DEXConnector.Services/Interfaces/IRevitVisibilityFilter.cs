/*
 * Exposes a visibility filter's element id and display name.
 */
using RevitConnector.RevitAPI.Interfaces;

namespace BaseRevitConnector.RevitAPI.Interfaces;

internal interface IRevitVisibilityFilter
{
    IRevitElementId ElementId { get; }
    string Name { get; }
}
