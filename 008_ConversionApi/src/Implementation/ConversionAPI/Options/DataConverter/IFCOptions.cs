namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
///   IFC data converter options.
/// </summary>
public class IFCOptions
{
    /// <summary>
    ///   Whether to include openings in the hierarchy. Default = false (i.e. openings are ignored when creating
    ///   the hierarchy).
    /// </summary>
    public bool WantOpeningsInHierarchy { get; set; }
    
    /// <summary>
    ///   Avoid preprocessing step to update certain properties names in model element properties. Only used
    ///   when converting from an IFC model and the model has the expected IfcPropertySet and IfcElementQuantity containing elements 
    ///   named "Revit_Revit Element Parameters" and "Revit_Revit Element Parameters1". Use the
    ///   --useRevitIFCParameterMapping when submitting the job to activate it.
    /// </summary>
    public bool UseRevitToIFCParameterMapping { get; set; }
    
    /// <summary>
    ///   Avoid geometry conversion step to convert IfcTesselation objects in the IFC model into shells model
    ///   objects. Conversion is performed by using the KernelClash executable which picks the best kernel based on the
    ///   model contents
    /// </summary>
    public GeometryConversionEnum GeometryConversion { get; set; }

    /// <summary>
    /// Options for IFC geometry format conversion (if needed)
    /// </summary>
    public enum GeometryConversionEnum
    {
        /// <summary>
        /// Zero, so a new IFCOptions uses NoConversion; the other two values convert all geometry
        /// to mesh or to faceted B-rep.
        /// </summary>
        NoConversion        = 0,
        AllToMesh           = 1,
        AllToFacetedBRep    = 2,
    }
}
