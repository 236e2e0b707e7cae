/*
 * Wraps a native Revit Transaction, passing Start, RollBack and Dispose straight through and
 * translating the commit status into the wrapper's own enum. Failure handling options cross the
 * boundary both ways: reading wraps the native options in a new RevitFailureHandlingOptions, and
 * writing unwraps the given wrapper. A caller can therefore read the options, adjust them and set
 * them back before committing.
 */
using System;
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitTransaction : IRevitTransaction
    {
        private readonly Transaction _transaction;

        public RevitTransaction(Transaction transaction)
        {
            _transaction = transaction;
        }

        public void Start()
        {
            _transaction.Start();
        }

        /// <summary>
        /// The native commit finishes before the status is mapped. If the mapping throws on an
        /// unmatched status, the commit has already taken effect in Revit.
        /// </summary>
        public RevitTransactionStatus Commit()
        {
            return MapToWrapperTransactionStatus(_transaction.Commit());
        }

        public void RollBack()
        {
            _transaction.RollBack();
        }

        /// <summary>
        /// Returns a new wrapper on each call around whatever options object Revit returns.
        /// </summary>
        public IRevitFailureHandlingOptions GetFailureHandlingOptions()
        {
            return new RevitFailureHandlingOptions(_transaction.GetFailureHandlingOptions());
        }

        /// <summary>
        /// The options must wrap a native FailureHandlingOptions, or the cast fails before Revit is
        /// reached.
        /// </summary>
        public void SetFailureHandlingOptions(IRevitFailureHandlingOptions options)
        {
            var nativeOptions = options.GetNativeElement<FailureHandlingOptions>();
            _transaction.SetFailureHandlingOptions(nativeOptions);
        }

        public void Dispose()
        {
            _transaction?.Dispose();
        }

        /// <summary>
        /// All five statuses map by name; anything else throws ArgumentException rather than
        /// falling back.
        /// </summary>
        private static RevitTransactionStatus MapToWrapperTransactionStatus(Autodesk.Revit.DB.TransactionStatus nativeStatus)
        {
            switch (nativeStatus)
            {
                case Autodesk.Revit.DB.TransactionStatus.Started:
                    return RevitTransactionStatus.Started;
                case Autodesk.Revit.DB.TransactionStatus.Committed:
                    return RevitTransactionStatus.Committed;
                case Autodesk.Revit.DB.TransactionStatus.RolledBack:
                    return RevitTransactionStatus.RolledBack;
                case Autodesk.Revit.DB.TransactionStatus.Error:
                    return RevitTransactionStatus.Error;
                case Autodesk.Revit.DB.TransactionStatus.Uninitialized:
                    return RevitTransactionStatus.Uninitialized;
                default:
                    throw new ArgumentException($"Unsupported transaction status: {nativeStatus}");
            }
        }
        public T GetNativeElement<T>()
        {
            return(T)(object) _transaction;
        }
    }
}
