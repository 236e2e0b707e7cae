// Stand-in for Autodesk Revit's API (Autodesk.Revit.DB.Events): the document events the connector listens to.
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB.Events
{
    public enum UndoOperation
    {
        TransactionCommitted,
        TransactionUndone,
        TransactionRedone,
        TransactionGroupRolledBack,
    }

    public class RevitAPIEventArgs : EventArgs
    {
        /// <summary>
        /// Cancellable is fixed at false for every event in this stub, and none of these args can
        /// be cancelled, whereas in Revit some pre-events, such as DocumentSaving, are cancellable.
        /// </summary>
        public bool Cancellable => false;
    }

    public class RevitAPIPreDocEventArgs : RevitAPIEventArgs
    {
        internal RevitAPIPreDocEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class RevitAPIPostDocEventArgs : RevitAPIEventArgs
    {
        internal RevitAPIPostDocEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentOpenedEventArgs : RevitAPIPostDocEventArgs { internal DocumentOpenedEventArgs(Document d) : base(d) { } }
    public class DocumentCreatedEventArgs : RevitAPIPostDocEventArgs { internal DocumentCreatedEventArgs(Document d) : base(d) { } }
    public class DocumentClosingEventArgs : RevitAPIPreDocEventArgs { internal DocumentClosingEventArgs(Document d) : base(d) { } }
    public class DocumentSavingEventArgs : RevitAPIPreDocEventArgs { internal DocumentSavingEventArgs(Document d) : base(d) { } }
    public class DocumentReloadedLatestEventArgs : RevitAPIPostDocEventArgs { internal DocumentReloadedLatestEventArgs(Document d) : base(d) { } }

    public class DocumentSavingAsEventArgs : RevitAPIPreDocEventArgs
    {
        internal DocumentSavingAsEventArgs(Document d, string path) : base(d) { PathName = path; }
        public string PathName { get; }
    }

    /// <summary>Progress of a long operation (FDX export or import); a handler may cancel the operation.</summary>
    public class ProgressChangedEventArgs : RevitAPIEventArgs
    {
        internal ProgressChangedEventArgs(string caption, int position, int upperRange)
        {
            Caption = caption;
            Position = position;
            UpperRange = upperRange;
        }

        public string Caption { get; }
        public int Position { get; }
        public int UpperRange { get; }
        internal bool Cancelled { get; private set; }

        public void Cancel() => Cancelled = true;
    }

    public class DocumentClosedEventArgs : RevitAPIEventArgs
    {
        internal DocumentClosedEventArgs(int documentId) { DocumentId = documentId; }
        public int DocumentId { get; }
    }

    /// <summary>What a committed transaction, or a rolled-back group, changed: found by comparing the document before and after.</summary>
    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document _document;
        private readonly List<ElementId> _added, _modified, _deleted;
        private readonly List<string> _names;

        internal DocumentChangedEventArgs(Document document, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted,
            List<string> names, UndoOperation operation)
        {
            _document = document;
            _added = added;
            _modified = modified;
            _deleted = deleted;
            _names = names;
            Operation = operation;
        }

        public UndoOperation Operation { get; }
        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
        public IList<string> GetTransactionNames() => _names.ToList();

        internal static (List<ElementId> added, List<ElementId> modified, List<ElementId> deleted) Diff(Document document, JsonObject before)
        {
            var old = ((JsonArray)before["elements"]).ToDictionary(e => (long)e["id"], e => e.ToJsonString());
            var now = ((JsonArray)document.Snapshot()["elements"]).ToDictionary(e => (long)e["id"], e => e.ToJsonString());
            return (now.Keys.Except(old.Keys).Select(i => new ElementId(i)).ToList(),
                now.Keys.Intersect(old.Keys).Where(i => now[i] != old[i]).Select(i => new ElementId(i)).ToList(),
                old.Keys.Except(now.Keys).Select(i => new ElementId(i)).ToList());
        }

        internal static void Raise(Document document, JsonObject before, string name, UndoOperation operation)
        {
            var (added, modified, deleted) = Diff(document, before);
            if (added.Count + deleted.Count + modified.Count == 0)
            {
                return;
            }

            document.IsModified |= operation == UndoOperation.TransactionCommitted;
            document.Application.OnDocumentChanged(new DocumentChangedEventArgs(document, added, modified, deleted, new List<string> { name }, operation));
        }
    }
}
