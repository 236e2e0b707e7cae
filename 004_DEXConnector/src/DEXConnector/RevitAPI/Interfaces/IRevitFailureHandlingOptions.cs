/*
 * Sets a failures preprocessor bound to the UI manager and returns an Action.
 */
using RevitConnector.UI;
using System;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitFailureHandlingOptions
{
    Action SetFailuresPreprocessor(IConnectorUiManager connectorUiManager);

    T GetNativeElement<T>();
}
