/*
 * Two process-wide switches, both on by default and changeable at run time.
 */
namespace RevitConnector;

internal static class FeatureFlags
{
    internal static bool EnableVisibilityFilter { get; set; } = true;

    internal static bool EnableFamilyDocumentSupport { get; set; } = true;
}
