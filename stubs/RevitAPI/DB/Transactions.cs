// Stand-in for Autodesk Revit's API (Autodesk.Revit.DB): transactions, sub-transactions, transaction groups and failures.
// Each one snapshots the document when it starts; rolling back restores that snapshot (IsModified included). Committing
// a transaction hands the failures posted during it to the failures preprocessor, then raises DocumentChanged with what
// changed; rolling back a group raises it with what the rollback changed back.
using System.Text.Json.Nodes;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        Committed = 2,
        RolledBack = 3,
        Pending = 4,
        Error = 5,
        Proceed = 6,
    }

    public abstract class TransactionBase : IDisposable
    {
        private JsonObject _snapshot;
        private bool _wasModified;

        internal TransactionBase(Document document, string name)
        {
            Document = document ?? throw new Exceptions.ArgumentNullException(nameof(document));
            Name = name;
        }

        internal Document Document { get; }
        internal string Name { get; }
        internal JsonObject Snapshot => _snapshot;
        public TransactionStatus GetStatus() => Status;
        public string GetName() => Name;
        internal TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public bool HasStarted() => Status != TransactionStatus.Uninitialized;
        public bool HasEnded() => Status is TransactionStatus.Committed or TransactionStatus.RolledBack;

        internal TransactionStatus Begin()
        {
            if (Status != TransactionStatus.Uninitialized)
            {
                throw new Exceptions.InvalidOperationException($"'{Name}' has already been started.");
            }

            _snapshot = Document.Snapshot();
            _wasModified = Document.IsModified;
            Document.OpenTransactions.Push(this);
            return Status = TransactionStatus.Started;
        }

        internal TransactionStatus End(bool commit)
        {
            if (Status != TransactionStatus.Started || Document.OpenTransactions.Peek() != this)
            {
                throw new Exceptions.InvalidOperationException($"'{Name}' is not the innermost open transaction.");
            }

            Document.OpenTransactions.Pop();
            if (!commit)
            {
                Document.Restore(_snapshot);
                Document.IsModified = _wasModified;
            }

            return Status = commit ? TransactionStatus.Committed : TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (Status == TransactionStatus.Started && Document.OpenTransactions.Count > 0 && Document.OpenTransactions.Peek() == this)
            {
                End(false);
            }
        }
    }

    public class Transaction : TransactionBase
    {
        private FailureHandlingOptions _failureOptions = new FailureHandlingOptions();

        public Transaction(Document document, string name) : base(document, name) { }
        public Transaction(Document document) : this(document, "Transaction") { }

        internal List<FailureMessageAccessor> Failures { get; } = new();

        public TransactionStatus Start()
        {
            if (Document.OpenTransactions.Any(t => t is Transaction))
            {
                throw new Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            }

            return Begin();
        }

        /// <summary>
        /// The name argument is ignored here, so the transaction keeps the name it was constructed
        /// with; in Revit, Start(string) sets the name.
        /// </summary>
        public TransactionStatus Start(string name) => Start();

        public TransactionStatus Commit()
        {
            var accessor = new FailuresAccessor(Failures);
            // The result the preprocessor returns is ignored here, so ProceedWithRollBack does not
            // roll back. Only an error still listed after the preprocessor runs makes Commit roll
            // back.
            _failureOptions.Preprocessor?.PreprocessFailures(accessor);
            if (Failures.Any(f => f.GetSeverity() == FailureSeverity.Error))
            {
                RollBack();
                return Status;
            }

            var before = Snapshot;
            var (added, modified, deleted) = DocumentChangedEventArgs.Diff(Document, before);
            UpdaterRegistry.Run(Document, before, added, modified, deleted);
            End(true);
            DocumentChangedEventArgs.Raise(Document, before, Name, UndoOperation.TransactionCommitted);
            return Status;
        }

        public TransactionStatus RollBack() => End(false);

        public FailureHandlingOptions GetFailureHandlingOptions() => _failureOptions;

        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _failureOptions = options;
    }

    public class SubTransaction : TransactionBase
    {
        public SubTransaction(Document document) : base(document, "Sub-transaction") { }

        public TransactionStatus Start()
        {
            if (!Document.OpenTransactions.Any(t => t is Transaction))
            {
                throw new Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
            }

            return Begin();
        }

        public TransactionStatus Commit() => End(true);
        public TransactionStatus RollBack() => End(false);
    }

    public class TransactionGroup : TransactionBase
    {
        public TransactionGroup(Document document, string name) : base(document, name) { }
        public TransactionGroup(Document document) : this(document, "Transaction group") { }

        public TransactionStatus Start()
        {
            if (Document.OpenTransactions.Any(t => t is Transaction))
            {
                throw new Exceptions.InvalidOperationException("A transaction group can't start inside a transaction.");
            }

            return Begin();
        }

        public TransactionStatus Commit() => End(true);
        /// <summary>
        /// Does the same as Commit here; in Revit, Assimilate also merges the group's transactions
        /// into a single undo entry.
        /// </summary>
        public TransactionStatus Assimilate() => End(true);

        public TransactionStatus RollBack()
        {
            var before = Document.Snapshot();
            End(false);
            DocumentChangedEventArgs.Raise(Document, before, Name, UndoOperation.TransactionGroupRolledBack);
            return Status;
        }
    }

    // ----- failures -----

    public enum FailureSeverity
    {
        None,
        Warning,
        Error,
        DocumentCorruption,
    }

    public enum FailureProcessingResult
    {
        Continue,
        ProceedWithCommit,
        ProceedWithRollBack,
        WaitForUserInput,
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor { get; private set; }

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            Preprocessor = preprocessor;
            return this;
        }

        public IFailuresPreprocessor GetFailuresPreprocessor() => Preprocessor;
    }

    public class FailureMessageAccessor
    {
        private readonly FailureSeverity _severity;
        private readonly string _text;

        internal FailureMessageAccessor(FailureSeverity severity, string text)
        {
            _severity = severity;
            _text = text;
        }

        public FailureSeverity GetSeverity() => _severity;
        public string GetDescriptionText() => _text;
    }

    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> _failures;

        internal FailuresAccessor(List<FailureMessageAccessor> failures) { _failures = failures; }

        public IList<FailureMessageAccessor> GetFailureMessages() => _failures.ToList();

        public void DeleteWarning(FailureMessageAccessor message)
        {
            if (message.GetSeverity() != FailureSeverity.Warning)
            {
                throw new Exceptions.ArgumentException("Only warnings can be deleted.");
            }

            _failures.Remove(message);
        }

        public void DeleteAllWarnings() => _failures.RemoveAll(f => f.GetSeverity() == FailureSeverity.Warning);
    }

    internal static class Failures
    {
        /// <summary>Posts a failure to the document's open transaction, as the host does when an operation has a problem.</summary>
        public static void Post(Document document, FailureSeverity severity, string text)
        {
            if (document.OpenTransactions.OfType<Transaction>().FirstOrDefault() is { } transaction)
            {
                transaction.Failures.Add(new FailureMessageAccessor(severity, text));
            }
        }
    }
}
