/*
 * Forwards the life cycle of one native TransactionGroup (start, commit, roll back, dispose) and
 * its HasStarted and HasEnded queries directly. It adds no checks or state of its own.
 */
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitTransactionGroup : IRevitTransactionGroup
    {
        private readonly TransactionGroup _transactionGroup;

        public RevitTransactionGroup(TransactionGroup transactionGroup)
        {
            _transactionGroup = transactionGroup;
        }

        public void Start()
        {
            _transactionGroup.Start();
        }

        public void Commit()
        {
            _transactionGroup.Commit();
        }

        public void RollBack()
        {
            _transactionGroup.RollBack();
        }

        /// <summary>
        /// Null-conditional, so disposing a wrapper around null does nothing; every other member
        /// would throw in that case.
        /// </summary>
        public void Dispose()
        {
            _transactionGroup?.Dispose();
        }

        public bool HasStarted()
        {
            return _transactionGroup.HasStarted();
        }
        public T GetNativeElement<T>()
        {
            return (T)(object)_transactionGroup;
        }

        public bool HasEnded()
        {
            return _transactionGroup.HasEnded();
        }
    }
}
