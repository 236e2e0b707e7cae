/*
 * Lists failure messages and deletes a given warning message.
 */
using System.Collections.Generic;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitFailuresAccessor
{
    IList<IRevitFailureMessageAccessor> GetFailureMessages();

    void DeleteWarning(IRevitFailureMessageAccessor message);

    T GetNativeElement<T>();
}
