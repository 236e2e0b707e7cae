/*
 * Adapts a Revit Group to the connector's IRevitGroup interface, delegating name, ids, pinning,
 * group type and ungrouping to the wrapped element. Parameters travel as (storage type, name,
 * value) tuples. GetParameters collects the writable ones that have values, and SetParameters
 * writes such tuples back by parameter name, so the output of one can feed the other. GroupId and
 * IsInGroup are not supported and throw.
 */
using BaseRevitConnector.Common;
using Newtonsoft.Json;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.Helpers;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using APIRevit = Autodesk.Revit.DB;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitGroup : IRevitGroup
    {
        private readonly Autodesk.Revit.DB.Group _group;

        public RevitGroup(Autodesk.Revit.DB.Group group)
        {
            _group = group;
        }

        /// <summary>
        /// Each access creates a new id wrapper.
        /// </summary>
        public IRevitElementId Id => new RevitElementId(_group.Id);

        public string Name => _group.Name;

        public string UniqueId => _group.UniqueId;

        public bool IsGroup => true;

        /// <summary>
        /// Passing no view asks for the model bounding box; returns null when Revit reports none
        /// for the group.
        /// </summary>
        public IXYZProxy GetBoundingBoxMin()
        {
            BoundingBoxXYZ boundingBox = _group.get_BoundingBox(null);
            if (boundingBox == null)
            {
                return null;
            }

            return new XYZProxy(boundingBox.Min);
        }
        /// <summary>
        /// Groups report no geometry instance transform; this always returns null.
        /// </summary>
        public (IXYZProxy origin, IXYZProxy basisX, IXYZProxy basisY, IXYZProxy basisZ)? GetFirstGeometryInstanceTransform()
        {
            return null;
        }

        public bool Pinned => _group.Pinned;

        public IRevitGroupType GroupType 
        { 
            // Each read wraps the current group type in a new RevitGroupType.
            get => new RevitGroupType(_group.GroupType);
            set
            {
                // A null assignment is ignored and leaves the group type unchanged; otherwise the
                // underlying Revit GroupType is assigned, which needs an open transaction.
                if(value != null)
                {
                    var groupType = value.GetNativeElement<APIRevit.GroupType>();
                    _group.GroupType = groupType;
                }                
            }
        }

        public IRevitElementId GroupId => throw new System.NotSupportedException();

        public void UngroupMembers()
        {
            _group.UngroupMembers();
        }

        public List<(RevitStorageType storageType, string name, object value)> GetParameters(params string[] filterParameters)
        {
            var parametersCollection = new List<(RevitStorageType storageType, string name, object value)>();

            foreach (Parameter parameter in _group.Parameters)
            {
                // Skips parameters without a value, read-only ones, and any whose name is in
                // filterParameters; for example, GetParameters("Comments") leaves out a parameter
                // named Comments.
                if (!parameter.HasValue || parameter.IsReadOnly || filterParameters.Contains(parameter.Definition.Name))
                {
                    continue;
                }

                switch (parameter.StorageType)
                {
                    case StorageType.Integer:
                        parametersCollection.Add((RevitStorageType.Integer, parameter.Definition.Name, parameter.AsInteger()));
                        break;
                    case StorageType.Double:
                        parametersCollection.Add((RevitStorageType.Double, parameter.Definition.Name, parameter.AsDouble()));
                        break;
                    case StorageType.String:
                        parametersCollection.Add((RevitStorageType.String, parameter.Definition.Name, parameter.AsString()));
                        break;
                    case StorageType.ElementId:
                        parametersCollection.Add((RevitStorageType.ElementId, parameter.Definition.Name, parameter.AsElementId()));
                        break;
                    // Storage types outside the four handled ones are dropped from the result.
                    default:
                        break;
                }
            }

            return parametersCollection;
        }

        public void SetParameters(List<(RevitStorageType storageType, string name, object value)> parameters)
        {
            foreach (var (storageType, name, value) in parameters)
            {
                // Looked up by name, so the target is the first parameter Revit finds with that
                // name; missing or read-only ones are skipped silently.
                var parameter = _group.LookupParameter(name);

                if (parameter == null || parameter.IsReadOnly)
                {
                    continue;
                }

                // The value is cast by the tuple's storage type, so a value of another runtime
                // type throws InvalidCastException; for example, an int paired with Double fails
                // the double unbox.
                switch (storageType)
                {
                    case RevitStorageType.Integer:
                        parameter.Set((int)value);
                        break;
                    case RevitStorageType.Double:
                        parameter.Set((double)value);
                        break;
                    case RevitStorageType.String:
                        parameter.Set((string)value);
                        break;
                    case RevitStorageType.ElementId:
                        parameter.Set((APIRevit.ElementId)value);
                        break;
                    default:
                        break;
                }
            }
        }

        public T GetNativeElement<T>()
        {
            // Throws InvalidCastException when T is not a type the Group converts to.
            return (T)(object)_group;
        }

        public bool IsInGroup()
        {
            throw new System.NotSupportedException();
        }
    }
}
