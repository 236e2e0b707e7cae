/*
 * Export log verbosity levels, increasing from None at 0 to All at 4.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum RevitFDXLogVerbosity
{
    None = 0,
    Errors = 1,
    Warnings = 2,
    Information = 3,
    All = 4
}
