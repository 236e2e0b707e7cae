using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.UI;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Wraps a transaction's failure handling options.
/// </summary>
internal class RevitFailureHandlingOptions : IRevitFailureHandlingOptions
{
    private FailureHandlingOptions _options;

    public RevitFailureHandlingOptions(FailureHandlingOptions options)
    {
        _options = options;
    }

    /// <summary>
    ///     Suppresses the transaction's warnings; the returned action tells the connector UI about them.
    /// </summary>
    public Action SetFailuresPreprocessor(IConnectorUiManager connectorUiManager)
    {
        var preprocessor = new SuppressWarningsTransaction(connectorUiManager);
        _options = _options.SetFailuresPreprocessor(preprocessor);
        return preprocessor.NotifyWarningsToConnector;
    }

    public T GetNativeElement<T>()
    {
        return (T)(object)_options;
    }
}
