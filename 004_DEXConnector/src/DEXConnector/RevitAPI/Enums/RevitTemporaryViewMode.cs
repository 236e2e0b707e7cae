/*
 * Temporary view modes, where only TemporaryHideIsolate, value 0, exists.
 */
namespace RevitConnector.RevitAPI.Enums;

public enum RevitTemporaryViewMode
{
    TemporaryHideIsolate = 0
}
