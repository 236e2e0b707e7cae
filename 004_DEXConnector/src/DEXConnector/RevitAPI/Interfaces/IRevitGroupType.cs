/*
 * Wraps a group type: a settable Name, an id, and parameter lists of storage-type, name and value
 * tuples for reading and writing.
 */
using System.Collections.Generic;
using Autodesk.DataExchange.UI.Core;
using RevitConnector.RevitAPI.Enums;
using Autodesk.Revit.DB;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitGroupType
{
    string Name { get; set; }

    IRevitElementId Id { get; }

    List<(RevitStorageType storageType, string name, object value)> GetParameters();

    void SetParameters(List<(RevitStorageType storageType, string name, object data)> parameters);

    T GetNativeElement<T>();
}
