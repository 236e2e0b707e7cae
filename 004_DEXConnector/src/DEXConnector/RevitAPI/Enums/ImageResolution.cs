/*
 * Resolutions whose numeric value equals the DPI, so DPI_300 casts to 300.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum ImageResolution
{
    DPI_72 = 72,
    DPI_150 = 150,
    DPI_300 = 300,
    DPI_600 = 600,
    DPI_1200 = 1200,
}
