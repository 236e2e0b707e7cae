/*
 * Adds no members to IRevitElement; collectors map it to ParameterFilterElement.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitParameterFilterElement : IRevitElement
{
}
