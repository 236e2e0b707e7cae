/*
 * Writes an exchange's thumbnail bytes to "<id>.bmp" in an ExchangesThumbnail folder under the
 * application base path and returns that path. The path is returned even when the image is null or
 * saving fails, so the return value does not show whether the file exists.
 */
using Autodesk.DataExchange.Core.Interface;
using System.IO;

namespace Autodesk.DataExchange.BaseModels.Helper
{
    internal static class Utilities
    {
        internal static string SaveExchangeThumbnail(string applicationBasePath, string exchangeId, byte[] image, ILogger logger)
        {
            string thumbnailCacheDir = Path.Combine(applicationBasePath, "ExchangesThumbnail");
            string thumbnailCachePath = Path.Combine(thumbnailCacheDir, exchangeId + ".bmp");

            try
            {
                // A null image writes nothing, and any file already at this path stays in place.
                if (image == null)
                    return thumbnailCachePath;

                // Create folder if it doesn't exist
                if (!Directory.Exists(thumbnailCacheDir))
                {
                    Directory.CreateDirectory(thumbnailCacheDir);
                }

                // Overwrites any existing thumbnail for the same exchange id.
                File.WriteAllBytes(thumbnailCachePath, image);
            }
            catch (Exception ex)
            {
                // Failures are only logged as warnings, so callers continue with the path.
                logger?.Warning($"Failed to save exchange thumbnail for '{exchangeId}': {ex}", nameof(SaveExchangeThumbnail));
            }

            return thumbnailCachePath;
        }
    }
}
