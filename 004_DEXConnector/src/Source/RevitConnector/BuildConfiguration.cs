/*
 * Holds fixed build settings for a Release, production build; both the version-suffix and
 * display-tag methods return empty strings here.
 */
namespace RevitConnector
{
    /// <summary>
    ///     Abstraction around build tags and version labels.
    /// </summary>
    internal static class BuildConfiguration
    {
        internal const string Name = "Release";

        internal const bool IsProductionBuild = true;

        /// <summary>
        /// Label text for non-production builds.
        /// </summary>
        internal const string NonProductionTag = "NOT FOR PRODUCTION USE";

        internal static string GetVersionSuffix()
        {
            return string.Empty;
        }

        internal static string GetDisplayTag()
        {
            return string.Empty;
        }
    }
}
