namespace Autodesk.GeometryUtilities.DX
{
    /// <summary>
    /// Formats an exchange is downloaded to (STEP, OBJ, SVF, GLTF) or uploaded from (STEP, OBJ, IFC).
    /// </summary>
    public enum DataFormat
    {
        Unknown,
        STEP,
        OBJ,
        SVF,
        GLTF,
        IFC
    }
}
