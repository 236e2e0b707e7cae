/*
 * OBJ upload options. The optional hierarchy and unit settings become translator producer options,
 * and any unset value becomes the target enum's default.
 */
namespace Autodesk.GeometryUtilities.DX.Options
{
    using DesignTranslator;

    public class OBJUploadOptions : UploadOptions
    {
        public OBJUploadOptions() : base(DataFormat.OBJ)
        {
        }

        /// <summary>
        /// The numbers are explicit because ToDTValue casts these values straight to the
        /// translator's hierarchy enum.
        /// </summary>
        public enum HierarchyType
        {
            None = 0,
            JustGroups = 1,
            ObjectsAndGroups = 2,
        }
        public HierarchyType? RespectHierarchy { get; set; }

        public UnitType? Unit { get; set; }

        internal override ProducerOptions DesignTranslatorOptions => new OBJProducerOptions()
        {
            RespectHierarchy = RespectHierarchy.ToDTValue(),
            Unit = Unit.ToDTValue()
        };
    }
}
