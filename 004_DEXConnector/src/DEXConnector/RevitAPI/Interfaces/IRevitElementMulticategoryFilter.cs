/*
 * An element filter that carries the category ids it covers.
 */
using System.Collections.Generic;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitElementMulticategoryFilter : IRevitElementFilter
{
    IList<IRevitElementId> CategoryIds { get; }
}
