namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// Options for export converter behavior.
    /// </summary>
    public class ExchangeOptions
    {
        /// <summary>
        /// When set to false, prevents a bunch of extra metadata attached to FullTag in the final IFC file.
        /// </summary>
        public bool WantParameters { get; set; } = true; 
        
        /// <summary>
        /// Optional proxy URL for user.
        /// </summary>
        public string ProxyUrl { get; set; }

        /// <summary>
        /// Indicates whether or not the Revit Id should be the IFC Label during export.
        /// </summary>
        public bool WantAssetIdAsLabel { get; set; }

        /// <summary>
        /// Indicates whether or not to use the default Revit category to IFC class mapping table.
        /// </summary>
        public bool UseDefaultCategoryMappingTable { get; set; }
    }
}
