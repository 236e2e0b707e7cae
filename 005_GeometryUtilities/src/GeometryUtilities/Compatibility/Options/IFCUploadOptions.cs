namespace Autodesk.GeometryUtilities.DX.Options
{
    using System.Collections.Generic;
    using System.Linq;

    using DesignTranslator;

    using static DesignTranslator.IFCProducerOptions;

    /// <summary>
    /// Upload options for IFC; each read of DesignTranslatorOptions builds a fresh
    /// IFCProducerOptions from the current property values.
    /// </summary>
    public class IFCUploadOptions : UploadOptions
    {
        public IFCUploadOptions() : base(DataFormat.IFC)
        {
        }

        /// <summary>
        ///   Specifies the configuration usage types to search geometry for, in priority order (preferentially use geometry with first config)
        /// </summary>
        public List<ConfigUsageType> PriorityForPrimaryShapeRepresentation { get; set; } = new List<ConfigUsageType>();

        /// <summary>
        /// A bool controlling whether to include openings and projections in the IFC hierarchy. The default (false) relegates these elements to relationships.
        /// </summary>
        public bool? WantOpeningsInHierarchy { get; set; }

        /// <summary>
        /// A bool controlling whether we should write out elements in IFC that are outside of an IfcProject. The default (false) prohibits this from happening
        // Note that this option is an escape hatch in case this breaks the IFC model in some significant way
        /// </summary>
        public bool? WantObjectsOutsideProject { get; set; }

        /// <summary>
        /// Specifies an option for Parameters Import
        /// </summary>
        public enum ParameterImportOption
        {
            /// <summary>
            /// Do not import the parameters
            /// </summary>
            None,

            /// <summary>
            /// Import all the parameters
            /// </summary>
            AllParameters,

            /// <summary>
            /// Import the parameters with non-empty Values 
            /// </summary>
            ParametersWithNonemptyValues,
        }

        /// <summary>
        /// Specifies the criterion for parameters import
        /// </summary>
        public ParameterImportOption? WantParameters { get; set; }

        /// <summary>
        /// Specifies a flag to indicate if the relationships to be included in the file
        /// </summary>
        public bool? WantRelationships { get; set; }

        /// <summary>
        /// Specifies a flag to use alignment segment geometry
        /// </summary>
        public bool? UseAlignmentSegmentGeometry { get; set; }

        /// <summary>
        ///   Specifies implementation rendering usage type used by representation item entity based on various options.
        /// </summary>
        public enum ConfigUsageType
        {
            /// <summary>
            /// Explicit values are kept because PriorityForPrimaryShapeRepresentation is converted
            /// to DesignTranslator.ConfigUsageType by numeric cast.
            /// </summary>
            Unknown = 0,
            CenterOfGravity = 1,
            BoundingBox = 2,
            Annotation = 3,
            Axis = 4,
            FootPrint = 5,
            Profile = 6,
            Surface = 7,
            Reference = 8,
            Body = 9,
            BodyFallback = 10,
            Clearance = 11,
            Lighting = 12,
        }

        /// <summary>
        /// ParameterImportOption and ConfigUsageType are cast by number, so their members must keep
        /// the same values as the DesignTranslator enums. A null WantParameters is sent as None,
        /// while the nullable bools pass through as null. PriorityForPrimaryShapeRepresentation
        /// must not be null, or Select throws ArgumentNullException.
        /// </summary>
        internal override ProducerOptions DesignTranslatorOptions => new IFCProducerOptions()
        {
            WantOpeningsInHierarchy = WantOpeningsInHierarchy,
            WantObjectsOutsideProject = WantObjectsOutsideProject,
            WantParameters = (IFCProducerOptions.ParameterImportOption)(WantParameters ?? ParameterImportOption.None),
            WantRelationships = WantRelationships,
            PriorityForPrimaryShapeRepresentation =
                PriorityForPrimaryShapeRepresentation.Select(x => (DesignTranslator.ConfigUsageType)x).ToList(),
            UseAlignmentSegmentGeometry = UseAlignmentSegmentGeometry,
        };
    }
}
