// Stand-in for Autodesk Revit's API (Autodesk.Revit.*), the host of the 004 connector plug-in, plus the Revit.Async
// library (RevitTask) and the host's sign-in service (AdWebServicesBase). Revit can't be had here; this plain stand-in
// holds only the types and members that 004 calls, written from those calls, and lets the connector's code run:
// - Documents live in memory (Application.NewProjectDocument/NewFamilyDocument/OpenDocumentFile). Save/SaveAs write a
//   model file, a JSON object {"title","family","lengthUnit","activeViewId","nextId","elements":[...]}; each element is
//   {"class":"Wall"|"Level"|"View3D"|"ViewPlan"|"FamilyInstance"|"Group"|...,"id","uniqueId","name","category":"OST_Walls",
//   "typeId","groupId","levelId","min":[x,y,z],"max":[x,y,z],"placement":{...},"parameters":[{"name","storage","value",
//   ...}],"entities":{...}} plus its class's own fields (views: "viewType","hiddenElements","hiddenCategories",
//   "filters"). A hand-written model may give only "class" and what it needs; ids are then numbered from 1000.
// - Elements are boxes in feet placed by a transform; a view's collector sees what the view shows (see DB/Views.cs).
// - Changes need an open transaction; rolling back restores the document (DB/Transactions.cs).
// - FDX export/import go through the local Data Exchange service (DB/Exchange.cs).
// - Nobody sits at it: see UI.cs for dialogs, picking and external events.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.Revit
{
    /// <summary>The host's sign-in service, answering for the signed-in local user.</summary>
    public class AdWebServicesBase
    {
        private static readonly AdWebServicesBase Instance = new();
        private readonly List<IAdWebServicesObserver> _observers = new();

        public static AdWebServicesBase GetInstance() => Instance;

        public bool IsLoggedIn() => true;
        public bool IsLoginExpired() => false;
        public string GetLoginUserName() => Environment.UserName;
        public string GetUserId() => "local-" + Environment.UserName;
        public string GetOAuth2AccessToken() => "local-token-" + Environment.UserName;

        public void AddObserver(IAdWebServicesObserver observer)
        {
            lock (_observers)
            {
                _observers.Add(observer);
            }
        }

        internal void NotifyLoggedIn()
        {
            List<IAdWebServicesObserver> observers;
            lock (_observers)
            {
                observers = _observers.ToList();
            }

            foreach (var observer in observers)
            {
                observer.OnAuthTokenReceived();
            }
        }
    }

    /// <summary>Told when the user signs in and a token is there.</summary>
    public interface IAdWebServicesObserver
    {
        void OnAuthTokenReceived();
    }

    /// <summary>The sign-in dialog: the local user is signed in already, so it tells the observers and succeeds.</summary>
    public class AdWebServicesBaseUI
    {
        private static readonly AdWebServicesBaseUI Instance = new();

        public static AdWebServicesBaseUI GetInstance() => Instance;

        public bool Login()
        {
            AdWebServicesBase.GetInstance().NotifyLoggedIn();
            return true;
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
        ReadOnly,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException(string parameterName) : base($"{parameterName} is null.") { }
    }

    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }

    public class FileNotFoundException : ApplicationException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>The user cancelled. Derives from the System type, which the connector catches.</summary>
    public class OperationCanceledException : System.OperationCanceledException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.DB
{
    public class AddInId
    {
        public AddInId(Guid guid) { GUID = guid; }
        public Guid GUID { get; }
        public Guid GetGUID() => GUID;
    }

    /// <summary>The elements selected when a ribbon command runs.</summary>
    public class ElementSet
    {
    }

    public class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid updaterGuid)
        {
            AddInId = addInId;
            Guid = updaterGuid;
        }

        public AddInId AddInId { get; }
        public Guid Guid { get; }
        public Guid GetGUID() => Guid;
    }

    public enum ChangePriority
    {
        FloorsRoofsStructuralWalls,
        Views,
        Annotations,
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        UpdaterId GetUpdaterId();
        ChangePriority GetChangePriority();
        string GetUpdaterName();
        string GetAdditionalInformation();
    }

    public class UpdaterData
    {
        private readonly Document _document;
        private readonly List<ElementId> _added, _modified, _deleted;

        internal UpdaterData(Document document, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted)
        {
            _document = document;
            _added = added;
            _modified = modified;
            _deleted = deleted;
        }

        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
    }

    /// <summary>Updaters and their triggers; a committing transaction runs the ones whose triggers its changes meet.</summary>
    public static class UpdaterRegistry
    {
        private static readonly List<(IUpdater updater, List<(ElementFilter filter, ChangeType change)> triggers)> Updaters = new();

        public static void RegisterUpdater(IUpdater updater) => RegisterUpdater(updater, false);

        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            lock (Updaters)
            {
                if (Updaters.Any(u => u.updater.GetUpdaterId().Guid == updater.GetUpdaterId().Guid))
                {
                    throw new Exceptions.ArgumentException("The updater is already registered.");
                }

                Updaters.Add((updater, new List<(ElementFilter, ChangeType)>()));
            }
        }

        public static bool IsUpdaterRegistered(UpdaterId id)
        {
            lock (Updaters)
            {
                return Updaters.Any(u => u.updater.GetUpdaterId().Guid == id.Guid);
            }
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            lock (Updaters)
            {
                Updaters.RemoveAll(u => u.updater.GetUpdaterId().Guid == id.Guid);
            }
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            lock (Updaters)
            {
                var entry = Updaters.FirstOrDefault(u => u.updater.GetUpdaterId().Guid == id.Guid);
                (entry.triggers ?? throw new Exceptions.ArgumentException("The updater is not registered.")).Add((filter, change));
            }
        }

        internal static void Run(Document document, System.Text.Json.Nodes.JsonObject before, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted)
        {
            List<(IUpdater updater, List<(ElementFilter filter, ChangeType change)> triggers)> updaters;
            lock (Updaters)
            {
                updaters = Updaters.ToList();
            }

            foreach (var (updater, triggers) in updaters)
            {
                bool Passes(ElementFilter f, ElementId id) => document.GetElement(id) is { } e && f.Passes(e);
                var a = added.Where(id => triggers.Any(t => t.change.Name == "addition" && Passes(t.filter, id))).ToList();
                var m = modified.Where(id => triggers.Any(t => t.change.Name.StartsWith("parameter:", StringComparison.Ordinal) && Passes(t.filter, id)
                    && ParameterChanged(document, before, id, t.change.Name["parameter:".Length..]))).ToList();
                var d = triggers.Any(t => t.change.Name == "deletion") ? deleted : new List<ElementId>();
                if (a.Count + m.Count + d.Count > 0)
                {
                    updater.Execute(new UpdaterData(document, a, m, d));
                }
            }
        }

        // Whether the element's parameter (built-in, named by its id) has another value than before the transaction.
        private static bool ParameterChanged(Document document, System.Text.Json.Nodes.JsonObject before, ElementId id, string parameterId)
        {
            string Value(System.Text.Json.Nodes.JsonNode element) => ((System.Text.Json.Nodes.JsonArray)element?["parameters"])?
                .FirstOrDefault(p => Enum.TryParse<BuiltInParameter>((string)p["builtIn"], out var b) && ((long)b).ToString() == parameterId)?["value"]?.ToJsonString();
            var old = ((System.Text.Json.Nodes.JsonArray)before["elements"]).FirstOrDefault(e => (long)e["id"] == id.Value);
            var now = new System.Text.Json.Nodes.JsonObject();
            document.GetElement(id).Write(now);
            return Value(old) != Value(now);
        }
    }
}

namespace Revit.Async
{
    using System.Collections.Concurrent;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Stand-in for the Revit.Async library: work runs in Revit's API context, i.e. on the host's main thread (the
    /// thread that called Initialize, as the add-in does at start-up). Called there, or before Initialize, the work
    /// runs at once; called from another thread, it waits in a queue that the host runs when idle
    /// (UIApplication.RaiseIdling on its main thread), as Revit runs the library's external event.
    /// </summary>
    public static class RevitTask
    {
        private static readonly ConcurrentQueue<Action> Pending = new();
        private static Thread _mainThread;

        public static void Initialize(UIApplication application) => _mainThread = Thread.CurrentThread;

        public static void Initialize(UIControlledApplication application) => _mainThread = Thread.CurrentThread;

        public static Task RunAsync(Action action) => RunAsync<bool>(() =>
        {
            action();
            return true;
        });

        public static Task RunAsync(Func<Task> function) => RunAsync<bool>(async () =>
        {
            await function();
            return true;
        });

        public static Task<T> RunAsync<T>(Func<T> function) => RunAsync<T>(() => Task.FromResult(function()));

        public static Task<T> RunAsync<T>(Func<Task<T>> function)
        {
            var main = _mainThread;
            if (main == null || main == Thread.CurrentThread || !main.IsAlive)
            {
                try
                {
                    return function();
                }
                catch (Exception e)
                {
                    return Task.FromException<T>(e);
                }
            }

            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Pending.Enqueue(async () =>
            {
                try
                {
                    done.TrySetResult(await function());
                }
                catch (OperationCanceledException e)
                {
                    done.TrySetCanceled(e.CancellationToken);
                }
                catch (Exception e)
                {
                    done.TrySetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>Runs the queued work; on the main thread only.</summary>
        internal static void RunPending()
        {
            if (Thread.CurrentThread != _mainThread)
            {
                return;
            }

            while (Pending.TryDequeue(out var work))
            {
                work();
            }
        }
    }
}
