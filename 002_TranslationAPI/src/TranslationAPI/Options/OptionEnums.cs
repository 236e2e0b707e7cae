namespace Autodesk.DesignTranslator
{

    /// <summary>
    /// Config usage types.
    /// </summary>
    public enum ConfigUsageType
    {
        /// <summary>
        /// Unknown comes first, so it takes value 0, which is what a ConfigUsageType field holds
        /// before anything is assigned. Members are numbered by position, so inserting one shifts
        /// the values of every member after it.
        /// </summary>
        Unknown,
        CenterOfGravity,
        BoundingBox,
        Annotation,
        Axis,
        FootPrint,
        Profile,
        Surface,
        Reference,
        Body,
        BodyFallback,
        Clearance,
        Lighting
    }

    /// <summary>
    /// Unit scale type options; describe what unit is applied after the import
    /// <para> 1: Unit scale type "constant unit" </para>
    /// <para> 2: Unit scale type "root display unit" </para>
    /// <para> 3: Unit scale type "component display unit" </para>
    /// </summary>
    public enum UnitScaleTypeEnum
    {
        /// <summary>
        /// Unit scale type "constant unit".
        /// </summary>
        UnitScaleType_ConstantUnit = 1,
        /// <summary>
        /// Unit scale type "root display unit".
        /// </summary>
        UnitScaleType_RootDisplayUnit = 2,
        /// <summary>
        /// Unit scale type "component display unit".
        /// </summary>
        UnitScaleType_ComponentDisplayUnit = 3
    }
}
