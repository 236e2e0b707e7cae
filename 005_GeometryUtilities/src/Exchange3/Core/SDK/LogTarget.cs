/*
 * Picks where log output goes; None is the default value.
 */
namespace Autodesk.GeometryUtilities.SDK
{
    public enum LogTarget
    {
        None,
        Console,
        File
    }
}
