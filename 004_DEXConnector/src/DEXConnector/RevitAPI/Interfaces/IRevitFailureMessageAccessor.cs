/*
 * Reads one failure message's severity and description text.
 */
using RevitConnector.RevitAPI.Enums;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitFailureMessageAccessor
{
    RevitFailureSeverity GetSeverity();

    string GetDescriptionText();

    T GetNativeElement<T>();
}
