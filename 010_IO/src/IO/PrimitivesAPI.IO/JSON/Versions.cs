namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON
{
    /// <summary>
    /// The type id versions that the ChangeSet parsers understand.
    /// </summary>
    public static class Versions
    {
        public const string Version_1_0_0 = "1.0.0";
        public const string Version_2_0_0 = "2.0.0";
    }
}
