/*
 * A disposable subtransaction with start, commit and rollback.
 */
using System;

namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitSubTransaction : IDisposable
{
    void Start();

    void Commit();

    void RollBack();

    T GetNativeElement<T>();
}
