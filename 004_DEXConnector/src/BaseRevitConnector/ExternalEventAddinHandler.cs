/*
 * Runs inside Revit when its external event fires. It creates a project from the default template,
 * saves it, opens and activates it, switches to the "{3D}" view if present, and then passes the
 * active document to PluginEntry.ExecuteImpl. An unsaved new project goes to NewDocumentStart.rvt
 * in the test harness document directory, replacing an earlier copy when that file is not in use.
 * Fixed five-second waits separate activation, view switching and the hand-off.
 */
using Autodesk.DataExchange;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BaseRevitConnector.TestHarness;
using System;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;

namespace RevitConnector
{
    public class ExternalEventAddinHandler : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            var path = app.Application.DefaultProjectTemplate;

            // A missing template ends the handler after logging, so ExecuteImpl is not reached.
            if (!File.Exists(path))
            {
                PluginEntry.Logger?.Information($"Template file not found: {path}", "Revit API");
                return;
            }

            string exchangePath = string.Empty;
            Document newAdocument = app.Application.NewProjectDocument(path);
            if (newAdocument != null)
            {
                // A document that was never saved has an empty PathName, which selects the save-as
                // branch.
                bool isNewDocument = string.IsNullOrEmpty(newAdocument.PathName);
                if (isNewDocument)
                {
                    string DocumentPath = BaseRevitConnector.TestHarness.Utilities.GetDocumentDirectory();
                    Console.WriteLine($"DocumentPath Directory: {DocumentPath}");

                    string customFilePath = System.IO.Path.Combine(DocumentPath, "NewDocumentStart.rvt");
                    if (File.Exists(customFilePath))
                    {
                        // A copy held open by another process is left in place, and the later
                        // SaveAs with overwrite enabled still targets the same path.
                        if (!BaseRevitConnector.TestHarness.Utilities.IsRevitFileInUse(customFilePath))
                        {
                            File.Delete(customFilePath);
                            PluginEntry.Logger?.Information($"File deleted successfully.", "Execute");
                        }
                        else
                        {
                            PluginEntry.Logger?.Information($"File is in use and cannot be deleted.", "Execute");
                        }
                    }

                    SaveAsOptions saveAsOptions = new SaveAsOptions();
                    saveAsOptions.OverwriteExistingFile = true;
                    newAdocument.SaveAs(customFilePath, saveAsOptions);
                    exchangePath = customFilePath;
                }
                else
                {
                    // A project that already has a path is saved in place and reopened from that
                    // path.
                    newAdocument.Save();
                    exchangePath = newAdocument.PathName;
                }

            }

            var uiDocument = app.OpenAndActivateDocument(exchangePath);
            if (uiDocument != null)
            {
                app.ActiveUIDocument.RefreshActiveView();
            }
            // Blocks the calling Revit thread for five seconds before the active document is read.
            Task.Delay(5000).Wait();

            var document = app.ActiveUIDocument?.Document;
            if (document != null && !document.IsFamilyDocument)
            {
                // Looks for the non-template 3D view named exactly "{3D}"; family documents skip
                // this step.
                View3D default3DView = new FilteredElementCollector(document)
                    .OfClass(typeof(View3D))
                    .Cast<View3D>()
                    .FirstOrDefault(v => !v.IsTemplate && v.Name == "{3D}");
                if (default3DView != null)
                {
                    app.ActiveUIDocument.ActiveView = default3DView;
                    Task.Delay(5000).Wait();
                }
            }
            PluginEntry.ExecuteImpl(app, app.ActiveUIDocument.Document);
        }

        public string GetName()
        {
            return "External Event Handler Example";
        }
    }
}
