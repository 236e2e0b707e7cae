using System.Collections.Generic;
using Autodesk.DataExchange.UI.Core;
using RevitConnector.RevitAPI.Enums;
using Autodesk.Revit.DB;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitGroupType
{
    string Name { get; set; }

    IRevitElementId Id { get; }

    List<(RevitStorageType storageDataType, string parameterName, object appendToValue)> GetParameters();

    void SetParameters(List<(RevitStorageType storageDataType, string parameterName, object value)> parameters);

    T GetNativeElement<T>();
}
