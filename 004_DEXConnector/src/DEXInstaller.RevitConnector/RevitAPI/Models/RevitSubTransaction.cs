/*
 * Forwards Start, Commit, RollBack and Dispose straight to one native SubTransaction without
 * checks, so Revit's own rules on call order apply unchanged.
 */
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
    internal class RevitSubTransaction : IRevitSubTransaction
    {
        private readonly SubTransaction _subTransaction;

        public RevitSubTransaction(SubTransaction subTransaction)
        {
            _subTransaction = subTransaction;
        }

        public void Start()
        {
            _subTransaction.Start();
        }

        public void Commit()
        {
            _subTransaction.Commit();
        }

        public void RollBack()
        {
            _subTransaction.RollBack();
        }

        /// <summary>
        /// The null-conditional call lets Dispose run even on a wrapper built around null, while
        /// the other methods would throw in that case.
        /// </summary>
        public void Dispose()
        {
            _subTransaction?.Dispose();
        }

        public T GetNativeElement<T>()
        {
            return(T)(object) _subTransaction;
        }
    }
}
