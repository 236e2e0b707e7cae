/*
 * A disposable transaction: start, commit returning a RevitTransactionStatus, rollback, and
 * getting or setting failure handling options.
 */
using RevitConnector.RevitAPI.Enums;
using System;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitTransaction : IDisposable
{
    void Start();

    RevitTransactionStatus Commit();

    void RollBack();

    IRevitFailureHandlingOptions GetFailureHandlingOptions();

    void SetFailureHandlingOptions(IRevitFailureHandlingOptions options);

    T GetNativeElement<T>();
}
