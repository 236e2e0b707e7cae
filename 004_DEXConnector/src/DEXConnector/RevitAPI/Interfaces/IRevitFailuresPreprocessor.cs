/*
 * Takes a failures accessor and returns a RevitFailureProcessingResult.
 */
using RevitConnector.RevitAPI.Enums;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitFailuresPreprocessor
{
    RevitFailureProcessingResult PreprocessFailures(IRevitFailuresAccessor failuresAccessor);

    T GetNativeElement<T>();
}
