/*
 * Adds group behavior to the element wrapper: a settable group type, ungrouping, and reading or
 * writing parameters as storage-type, name and value tuples.
 */
using System.Collections.Generic;
using RevitConnector.RevitAPI.Enums;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitGroup : IRevitElement
{
    IRevitGroupType GroupType { get; set; }

    void UngroupMembers();

    List<(RevitStorageType storageType, string name, object value)> GetParameters(params string[] filterParameters);

    void SetParameters(List<(RevitStorageType storageType, string name, object value)> parameters);
}
