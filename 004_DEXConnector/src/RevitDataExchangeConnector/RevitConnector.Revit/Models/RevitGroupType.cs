using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
    /// <summary>
    ///     Represents a Revit group type.
    /// </summary>
    internal class RevitGroupType : IRevitGroupType
    {
        /// <summary>
        ///     The underlying Revit group type.
        /// </summary>
        private readonly Autodesk.Revit.DB.GroupType _groupType;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RevitGroupType" /> class.
        /// </summary>
        /// <param name="groupType">The Revit group type.</param>
        public RevitGroupType(Autodesk.Revit.DB.GroupType groupType)
        {
            _groupType = groupType;
        }

        /// <summary>
        ///     Gets the name of the group type.
        /// </summary>
        public string Name
        {
            get => _groupType.Name;
            // Setting Name changes the Revit element, so it needs an open transaction.
            set => _groupType.Name = value;
        }

        /// <summary>
        ///     Gets the unique identifier of the group type.
        /// </summary>
        public IRevitElementId Id => new RevitElementId(_groupType.Id);

        /// <summary>
        ///     Gets the list of parameters for the group type.
        /// </summary>
        /// <returns>A list of parameters.</returns>
        public List<(RevitStorageType storageType, string name, dynamic value)> GetParameters()
        {
            var parameters = new List<(RevitStorageType storageType, string name, dynamic value)>();
            foreach (Autodesk.Revit.DB.Parameter parameter in _groupType.Parameters)
            {
                // Empty and read-only parameters are skipped, so the list holds only values that
                // SetParameters could write back.
                if (!parameter.HasValue || parameter.IsReadOnly)
                {
                    continue;
                }

                // Parameters with any other storage type, such as None, are left out.
                switch (parameter.StorageType)
                {
                    case Autodesk.Revit.DB.StorageType.Integer:
                        parameters.Add(new ValueTuple<RevitStorageType, string, dynamic>(RevitStorageType.Integer, parameter.Definition.Name, parameter.AsInteger()));
                        break;
                    case Autodesk.Revit.DB.StorageType.Double:
                        parameters.Add(new ValueTuple<RevitStorageType, string, dynamic>(RevitStorageType.Double, parameter.Definition.Name, parameter.AsDouble()));
                        break;
                    case Autodesk.Revit.DB.StorageType.String:
                        parameters.Add(new ValueTuple<RevitStorageType, string, dynamic>(RevitStorageType.String, parameter.Definition.Name, parameter.AsString()));
                        break;
                    case Autodesk.Revit.DB.StorageType.ElementId:
                        // ElementId values only have meaning within their own document. Applied to
                        // a group type in another document, they may point to a different element
                        // or to none.
                        parameters.Add(new ValueTuple<RevitStorageType, string, dynamic>(RevitStorageType.ElementId, parameter.Definition.Name, parameter.AsElementId()));
                        break;
                }
            }

            return parameters;
        }

        /// <summary>
        ///     Sets the list of parameters for the group type.
        /// </summary>
        /// <param name="parameters">A list of parameters.</param>
        public void SetParameters(List<(RevitStorageType storageType, string name, dynamic data)> parameters)
        {
            foreach ((RevitStorageType storageType, string name, dynamic data) in parameters)
            {
                // Parameters are found by name. Names missing on this type, and read-only
                // parameters, are silently skipped.
                Autodesk.Revit.DB.Parameter parameter = _groupType.LookupParameter(name);
                if (parameter == null || parameter.IsReadOnly)
                {
                    continue;
                }

                // Each cast converts the dynamic value at runtime. A value that can't convert,
                // such as a string under Integer, throws and stops the loop, leaving earlier
                // parameters already set.
                switch (storageType)
                {
                    case RevitStorageType.Integer:
                        parameter.Set((int)data);
                        break;
                    case RevitStorageType.Double:
                        parameter.Set((double)data);
                        break;
                    case RevitStorageType.String:
                        parameter.Set((string)data);
                        break;
                    case RevitStorageType.ElementId:
                        parameter.Set((Autodesk.Revit.DB.ElementId)data);
                        break;
                }
            }
        }

        /// <summary>
        ///     Gets the native Revit element.
        /// </summary>
        public T GetNativeElement<T>()
        {
            return (T)(object)_groupType;
        }
    }
}
