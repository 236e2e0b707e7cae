/*
 * A failures preprocessor that can also notify the connector of warnings.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitSuppressWarningsTransaction : IRevitFailuresPreprocessor
{
    void NotifyWarningsToConnector();
}
