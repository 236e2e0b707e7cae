/*
 * A disposable transaction group with start, commit, rollback and started or ended checks.
 */
using System;

namespace RevitConnector.RevitAPI.Interfaces;
internal interface IRevitTransactionGroup : IDisposable
{
    void Start();

    void Commit();

    void RollBack();

    bool HasStarted();

    bool HasEnded();

    T GetNativeElement<T>();
}
