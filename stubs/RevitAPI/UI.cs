// Stand-in for Autodesk Revit's API (Autodesk.Revit.UI, .UI.Selection, .UI.Events): the host's user interface without a
// screen. Every UIApplication made on one Application shares its state (active document, events, command bindings).
// Nobody sits at the stand-in: TaskDialog prints and answers its default (or what a DialogBoxShowing handler chose),
// picking a point or placing an instance is cancelled as a user pressing Esc would, and a raised external event runs on
// the host's main thread when it is next idle.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>A command an add-in puts on the ribbon.</summary>
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    /// <summary>The host-side state of the user interface, one per Application.</summary>
    internal class UiState
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Application, UiState> States = new();
        public Document ActiveDocument;
        public readonly Dictionary<string, AddInCommandBinding> Bindings = new();
        public readonly List<RibbonPanel> Panels = new();
        public EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;
        public EventHandler<IdlingEventArgs> Idling;
        public EventHandler<ViewActivatedEventArgs> ViewActivated;
        public readonly System.Collections.Concurrent.ConcurrentQueue<ExternalEvent> RaisedEvents = new();
        public static UiState Last;

        public static UiState Of(Application application) => Last = States.GetValue(application, _ => new UiState());
    }

    public class UIControlledApplication
    {
        private readonly UiState _state;

        /// <summary>What the host hands an add-in at start-up.</summary>
        public UIControlledApplication(Application application)
        {
            ControlledApplication = new ControlledApplication(application);
            _state = UiState.Of(application);
        }

        public ControlledApplication ControlledApplication { get; }
        /// <summary>
        /// Revit gives the id from the add-in's manifest, while this stub gives every
        /// UIControlledApplication the same fixed id.
        /// </summary>
        public AddInId ActiveAddInId { get; } = new AddInId(new Guid("7c3e4a1d-2b6f-4e8a-9d05-1f2a3b4c5d6e"));
        /// <summary>
        /// Revit gives the handle of its main window here, but this stub always gives zero.
        /// </summary>
        public nint MainWindowHandle => 0;

        public event EventHandler<ViewActivatedEventArgs> ViewActivated { add => _state.ViewActivated += value; remove => _state.ViewActivated -= value; }
        public event EventHandler<IdlingEventArgs> Idling { add => _state.Idling += value; remove => _state.Idling -= value; }
        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing { add => _state.DialogBoxShowing += value; remove => _state.DialogBoxShowing -= value; }

        public AddInCommandBinding CreateAddInCommandBinding(RevitCommandId commandId)
        {
            if (_state.Bindings.ContainsKey(commandId.Name))
            {
                throw new Exceptions.ArgumentException($"Command {commandId.Name} is already bound.");
            }

            return _state.Bindings[commandId.Name] = new AddInCommandBinding(commandId);
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel("Add-Ins", panelName);

        /// <summary>
        /// Revit puts the panel on the named tab, but this stub ignores tabName and keeps every
        /// panel in one list with no tab.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            _state.Panels.Add(panel);
            return panel;
        }

        /// <summary>
        /// Revit adds a custom tab to its ribbon here, but this stub's empty body does nothing.
        /// </summary>
        public void CreateRibbonTab(string tabName)
        {
        }
    }

    public class UIApplication
    {
        private readonly UiState _state;

        public UIApplication(Application application)
        {
            Application = application;
            _state = UiState.Of(application);
        }

        public Application Application { get; }
        /// <summary>
        /// As in UIControlledApplication, this is a fixed zero, where Revit gives its main window's
        /// handle.
        /// </summary>
        public nint MainWindowHandle => 0;

        public UIDocument ActiveUIDocument =>
            _state.ActiveDocument is { IsValidObject: true } d ? new UIDocument(d) : Application.Documents.LastOrDefault() is { } last ? new UIDocument(last) : null;

        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing { add => _state.DialogBoxShowing += value; remove => _state.DialogBoxShowing -= value; }
        public event EventHandler<IdlingEventArgs> Idling { add => _state.Idling += value; remove => _state.Idling -= value; }
        public event EventHandler<ViewActivatedEventArgs> ViewActivated { add => _state.ViewActivated += value; remove => _state.ViewActivated -= value; }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var document = Application.OpenDocumentFile(fileName);
            var previous = _state.ActiveDocument;
            _state.ActiveDocument = document;
            new UIDocument(document).Activated(previous?.ActiveView);
            return new UIDocument(document);
        }

        /// <summary>Runs a command as the user would: its add-in binding, when CanExecute allows it.</summary>
        public void PostCommand(RevitCommandId commandId)
        {
            // Revit only queues a posted command and runs it after control returns from the
            // current API context. This stub runs the add-in binding at once, and a command with
            // no binding throws instead of running Revit's own command.
            if (!_state.Bindings.TryGetValue(commandId.Name, out var binding))
            {
                throw new Exceptions.ArgumentException($"Command {commandId.Name} can't be posted.");
            }

            binding.Run(ActiveUIDocument?.Document);
        }

        /// <summary>
        /// What the host does when it has nothing to do: runs the work queued for its main thread (Revit.Async) and the
        /// raised external events, then raises Idling.
        /// </summary>
        public void RaiseIdling()
        {
            global::Revit.Async.RevitTask.RunPending();
            while (_state.RaisedEvents.TryDequeue(out var raised))
            {
                raised.Run(this);
            }

            _state.Idling?.Invoke(this, new IdlingEventArgs());
        }

        internal static DialogBoxShowingEventArgs ShowDialog(string dialogId, string message)
        {
            var args = new TaskDialogShowingEventArgs(dialogId, message);
            if (UiState.Last?.DialogBoxShowing is { } handler && UiState.Last.ActiveDocument is { } document)
            {
                handler(new UIApplication(document.Application), args);
            }

            return args;
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
        public UIApplication Application => new UIApplication(Document.Application);
        public Selection.Selection Selection => new Selection.Selection(Document);

        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                var previous = Document.ActiveView;
                Document.ActiveView = value;
                UiState.Of(Document.Application).ActiveDocument = Document;
                Activated(previous);
            }
        }

        public View ActiveGraphicalView => Document.ActiveView is { CanBePrinted: true } v ? v : null;

        /// <summary>
        /// Revit redraws the active view here, but this stub's empty body has no effect.
        /// </summary>
        public void RefreshActiveView()
        {
        }

        /// <summary>Zooms to the elements: here it only checks that they are in the document.</summary>
        public void ShowElements(ICollection<ElementId> elementIds)
        {
            if (elementIds.Any(id => Document.GetElement(id) == null))
            {
                throw new Exceptions.ArgumentException("An element to show is not in the document.");
            }
        }

        public void ShowElements(ElementId elementId) => ShowElements(new List<ElementId> { elementId });

        public void PromptForFamilyInstancePlacement(FamilySymbol symbol) =>
            throw new Exceptions.OperationCanceledException("The placement was cancelled: nobody is at the stand-in host.");

        public void SaveAs(UISaveAsOptions options)
        {
            if (string.IsNullOrEmpty(Document.PathName))
            {
                throw new Exceptions.OperationCanceledException("Save As was cancelled: nobody is at the stand-in host to pick a file.");
            }

            Document.SaveAs(Document.PathName, new SaveAsOptions { OverwriteExistingFile = true });
        }

        internal void Activated(View previous)
        {
            UiState.Of(Document.Application).ViewActivated?.Invoke(Application, new ViewActivatedEventArgs(Document, Document.ActiveView, previous));
        }
    }

    public class UISaveAsOptions
    {
        public bool ShowOverwriteWarning { get; set; }
    }

    public class RevitCommandId
    {
        private RevitCommandId(string name) { Name = name; }

        public string Name { get; }
        /// <summary>
        /// Revit gives each command a fixed integer id. This stub hashes the name, and on .NET Core
        /// and later string hash codes can differ from one process to the next, so the value holds
        /// only within one run.
        /// </summary>
        public int Id => Name.GetHashCode();

        /// <summary>Built-in commands are looked up by their "ID_..." name.</summary>
        public static RevitCommandId LookupCommandId(string name) => name?.StartsWith("ID_", StringComparison.Ordinal) == true ? new RevitCommandId(name) : null;
    }

    public class AddInCommandBinding
    {
        internal AddInCommandBinding(RevitCommandId commandId) { RevitCommandId = commandId; }

        public RevitCommandId RevitCommandId { get; }
        public event EventHandler<ExecutedEventArgs> Executed;
        public event EventHandler<CanExecuteEventArgs> CanExecute;

        internal void Run(Document document)
        {
            var can = new CanExecuteEventArgs(document);
            CanExecute?.Invoke(this, can);
            if (CanExecute == null || can.CanExecute)
            {
                Executed?.Invoke(this, new ExecutedEventArgs(document, RevitCommandId));
            }
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public RibbonItem AddItem(RibbonItemData data)
        {
            var item = new PushButton(data);
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public abstract class RibbonItemData
    {
        internal RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public abstract class RibbonItem
    {
        internal RibbonItem(RibbonItemData data) { Name = data.Name; ItemText = data.Text; ToolTip = data.ToolTip; }
        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(RibbonItemData data) : base(data) { }
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
        CommandLink1 = 1001,
        CommandLink2 = 1002,
        CommandLink3 = 1003,
        CommandLink4 = 1004,
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
    }

    public enum TaskDialogCommandLinkId
    {
        CommandLink1 = 1001,
        CommandLink2 = 1002,
        CommandLink3 = 1003,
        CommandLink4 = 1004,
    }

    /// <summary>A dialog that prints itself and answers its default button.</summary>
    public class TaskDialog
    {
        private readonly List<(TaskDialogCommandLinkId id, string text)> _links = new();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; }
        public string Id { get; set; } = string.Empty;
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string FooterText { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;
        public TaskDialogResult DefaultButton { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => _links.Add((id, mainContent));

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();

        public TaskDialogResult Show()
        {
            Console.WriteLine($"[TaskDialog] {Title}: {MainInstruction}{(string.IsNullOrEmpty(MainContent) ? string.Empty : " " + MainContent)}");
            foreach (var (id, text) in _links)
            {
                Console.WriteLine($"[TaskDialog]   {id}: {text}");
            }

            var args = (TaskDialogShowingEventArgs)UIApplication.ShowDialog(Id, MainInstruction);
            if (args.Overridden is { } chosen)
            {
                return (TaskDialogResult)chosen;
            }

            if (DefaultButton != TaskDialogResult.None)
            {
                return DefaultButton;
            }

            return _links.Count > 0 ? (TaskDialogResult)_links[0].id
                : CommonButtons.HasFlag(TaskDialogCommonButtons.Ok) ? TaskDialogResult.Ok
                : CommonButtons.HasFlag(TaskDialogCommonButtons.Yes) ? TaskDialogResult.Yes
                : TaskDialogResult.Close;
        }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Pending,
        Denied,
        TimedOut,
    }

    /// <summary>
    /// An event the add-in raises (from any thread) to run work in the host's API context: its handler runs once on the
    /// host's main thread when the host is next idle. Raised again before that, it stays pending once.
    /// </summary>
    public class ExternalEvent : IDisposable
    {
        private readonly IExternalEventHandler _handler;
        private int _pending;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public bool IsPending => _pending != 0;

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler ?? throw new Exceptions.ArgumentNullException(nameof(handler)));

        public ExternalEventRequest Raise()
        {
            var state = UiState.Last;
            if (state?.ActiveDocument == null)
            {
                return ExternalEventRequest.Denied;
            }

            if (Interlocked.Exchange(ref _pending, 1) == 0)
            {
                state.RaisedEvents.Enqueue(this);
            }

            return ExternalEventRequest.Accepted;
        }

        // On the main thread; a failing handler is reported, as Revit does, and the host goes on.
        internal void Run(UIApplication application)
        {
            Interlocked.Exchange(ref _pending, 0);
            try
            {
                _handler.Execute(application);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Revit: the external event {_handler.GetName()} failed: {e.Message}");
            }
        }

        /// <summary>
        /// Revit releases the external event on Dispose, but this stub does nothing here, so a
        /// disposed event can still be raised and run at the next idle.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The selection of a document.</summary>
    public class Selection
    {
        private readonly Document _document;

        internal Selection(Document document) { _document = document; }

        public ICollection<ElementId> GetElementIds() => _document.Selection.Where(i => _document.GetElement(new ElementId(i)) != null).Select(i => new ElementId(i)).ToList();

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            _document.Selection.Clear();
            _document.Selection.UnionWith(elementIds.Select(i => i.Value));
        }

        public XYZ PickPoint(string statusPrompt) =>
            throw new Exceptions.OperationCanceledException("Picking was cancelled: nobody is at the stand-in host.");
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class DialogBoxShowingEventArgs : RevitAPIEventArgsBase
    {
        internal DialogBoxShowingEventArgs(string dialogId) { DialogId = dialogId; }

        public string DialogId { get; }
        internal int? Overridden { get; private set; }

        public bool OverrideResult(int resultCode)
        {
            Overridden = resultCode;
            return true;
        }
    }

    public class TaskDialogShowingEventArgs : DialogBoxShowingEventArgs
    {
        internal TaskDialogShowingEventArgs(string dialogId, string message) : base(dialogId) { Message = message; }
        public string Message { get; }
    }

    public class RevitAPIEventArgsBase : EventArgs
    {
    }

    public class IdlingEventArgs : RevitAPIEventArgsBase
    {
        /// <summary>
        /// Revit then raises Idling again soon even when the user does nothing. This stub's empty
        /// body has no effect, so Idling comes only when the host calls RaiseIdling.
        /// </summary>
        public void SetRaiseWithoutDelay()
        {
        }
    }

    public class ViewActivatedEventArgs : RevitAPIEventArgsBase
    {
        internal ViewActivatedEventArgs(Document document, View current, View previous)
        {
            Document = document;
            CurrentActiveView = current;
            PreviousActiveView = previous;
        }

        public Document Document { get; }
        public View CurrentActiveView { get; }
        public View PreviousActiveView { get; }
    }

    public class ExecutedEventArgs : RevitAPIEventArgsBase
    {
        internal ExecutedEventArgs(Document document, RevitCommandId commandId)
        {
            ActiveDocument = document;
            CommandId = commandId;
        }

        public Document ActiveDocument { get; }
        public RevitCommandId CommandId { get; }
    }

    public class CanExecuteEventArgs : RevitAPIEventArgsBase
    {
        internal CanExecuteEventArgs(Document document) { ActiveDocument = document; }
        public Document ActiveDocument { get; }
        public bool CanExecute { get; set; }
    }
}
