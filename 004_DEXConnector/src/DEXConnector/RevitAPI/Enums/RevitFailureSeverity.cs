/*
 * Failure severities None, Warning and Error, numbered 0 to 2.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum RevitFailureSeverity
{
    None = 0,
    Warning = 1,
    Error = 2
}
