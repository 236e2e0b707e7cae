using System.Collections.Generic;
using RevitConnector.RevitAPI.Enums;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitGroup : IRevitElement
{
    IRevitGroupType GroupType { get; set; }

    void UngroupMembers();

    List<(RevitStorageType storageDataType, string parameterName, object appendToValue)> GetParameters(params string[] filterParameters);

    void SetParameters(List<(RevitStorageType storageDataType, string parameterName, object value)> parameters);
}
