// Stand-in for Autodesk Revit's API (Autodesk.Revit.ApplicationServices): the application that opens and creates
// documents and raises the document events.
using System.Text.Json.Nodes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private readonly List<Document> _documents = new();

        public Application()
        {
            Create = new Creation.Application();
        }

        public string VersionName => "Autodesk Revit " + VersionNumber;
        /// <summary>
        /// The version values here are fixed strings, whereas Revit reports those of the running
        /// product.
        /// </summary>
        public string VersionNumber => "2025";
        public string VersionBuild => "25.0.0.0";
        public string SubVersionNumber => "2025.0";
        /// <summary>
        /// Language is a fixed string in this stub, whereas Revit gives a LanguageType value for
        /// the running session.
        /// </summary>
        public string Language => "English_USA";
        public string DefaultProjectTemplate { get; set; } = string.Empty;
        public string SharedParametersFilename { get; set; } = string.Empty;
        public Creation.Application Create { get; }
        /// <summary>
        /// Each call returns a new list copy of the open documents, whereas Revit returns a
        /// DocumentSet.
        /// </summary>
        public IList<Document> Documents => _documents.ToList();

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
        public event EventHandler<DocumentReloadedLatestEventArgs> DocumentReloadedLatest;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>A new project: from the template file when one is given, else with one level, its plan and a {3D} view.</summary>
        public Document NewProjectDocument(string templateFileName)
        {
            var document = string.IsNullOrEmpty(templateFileName)
                ? DocumentFile.NewProject(this, "Project" + (_documents.Count + 1))
                : DocumentFile.FromTemplate(this, templateFileName, false, "Project" + (_documents.Count + 1));
            return Opened(document, created: true);
        }

        /// <summary>A new family document from a family template file.</summary>
        public Document NewFamilyDocument(string templateFileName) =>
            Opened(DocumentFile.FromTemplate(this, templateFileName, true, "Family" + (_documents.Count + 1)), created: true);

        public Document OpenDocumentFile(string fileName)
        {
            var full = Path.GetFullPath(fileName);
            var open = _documents.FirstOrDefault(d => d.PathName == full);
            return open ?? Opened(DocumentFile.Read(this, fileName), created: false);
        }

        public DefinitionFile OpenSharedParameterFile() =>
            string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename) ? null : new DefinitionFile(SharedParametersFilename);

        /// <summary>
        /// Usage analytics for the host's own channel. The stand-in sends nothing anywhere: it hands the add-in's id
        /// and the data (as text) to <see cref="AdpDataSent"/>, where the host program shows them.
        /// </summary>
        public void SendAdpData(AddInId addInId, object data) => AdpDataSent?.Invoke(this, $"{addInId.GUID} {data}");

        /// <summary>Stand-in only: what the add-ins sent through <see cref="SendAdpData"/>.</summary>
        public event EventHandler<string> AdpDataSent;

        /// <summary>Tells the progress of an operation; throws OperationCanceledException when a handler cancelled it.</summary>
        internal void OnProgress(string caption, int position, int upperRange)
        {
            var args = new ProgressChangedEventArgs(caption, position, upperRange);
            ProgressChanged?.Invoke(this, args);
            if (args.Cancelled) throw new Exceptions.OperationCanceledException($"{caption} was cancelled.");
        }

        internal void OnDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

        internal void OnSaving(Document document, string newPath)
        {
            if (newPath == null) DocumentSaving?.Invoke(this, new DocumentSavingEventArgs(document));
            else DocumentSavingAs?.Invoke(this, new DocumentSavingAsEventArgs(document, newPath));
        }

        internal void OnReloadedLatest(Document document) => DocumentReloadedLatest?.Invoke(this, new DocumentReloadedLatestEventArgs(document));

        internal void CloseDocument(Document document)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
            var index = _documents.IndexOf(document);
            _documents.Remove(document);
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(index));
        }

        private Document Opened(Document document, bool created)
        {
            _documents.Add(document);
            if (created) DocumentCreated?.Invoke(this, new DocumentCreatedEventArgs(document));
            else DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
            return document;
        }
    }

    /// <summary>The application as an add-in sees it at start-up: the same events.</summary>
    public class ControlledApplication
    {
        private readonly Application _application;

        internal ControlledApplication(Application application) { _application = application; }

        public string VersionName => _application.VersionName;
        public string VersionNumber => _application.VersionNumber;
        public string VersionBuild => _application.VersionBuild;
        public string SubVersionNumber => _application.SubVersionNumber;

        public void SendAdpData(AddInId addInId, object data) => _application.SendAdpData(addInId, data);

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => _application.DocumentChanged += value; remove => _application.DocumentChanged -= value; }
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => _application.DocumentOpened += value; remove => _application.DocumentOpened -= value; }
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated { add => _application.DocumentCreated += value; remove => _application.DocumentCreated -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => _application.DocumentClosing += value; remove => _application.DocumentClosing -= value; }
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed { add => _application.DocumentClosed += value; remove => _application.DocumentClosed -= value; }
        public event EventHandler<DocumentSavingEventArgs> DocumentSaving { add => _application.DocumentSaving += value; remove => _application.DocumentSaving -= value; }
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs { add => _application.DocumentSavingAs += value; remove => _application.DocumentSavingAs -= value; }
        public event EventHandler<DocumentReloadedLatestEventArgs> DocumentReloadedLatest { add => _application.DocumentReloadedLatest += value; remove => _application.DocumentReloadedLatest -= value; }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Application
    {
        internal Application() { }

        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
        public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);
    }
}
