/*
 * Adds no members to IRevitView; collectors map it to View3D.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitView3D : IRevitView
{
}
