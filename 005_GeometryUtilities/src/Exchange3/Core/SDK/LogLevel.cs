/*
 * Ranks severity from Debug at 0 to Error at 3, so levels compare numerically.
 */
namespace Autodesk.GeometryUtilities.SDK
{
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
