/*
 * Provides helpers for a Revit test harness and an external event handler that opens or switches
 * model documents. The helpers copy a model file beside itself, manage a RevitDocuments folder
 * under the user's ApplicationData, test whether a file is exclusively lockable, and add an
 * isometric 3D view. DocumentHandler.Execute runs on Revit's API thread. Depending on
 * DocumentAction, it first saves a new or non-active document to produce ModelPath. It then opens
 * and activates that path, may close the previously active document, and tries to make a 3D view
 * active. A caller sets DocumentAction and possibly ModelPath, raises the event, reads Document,
 * Exception and IsActiveViewSet, and then calls Reset before the next run.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using RevitConnector;

namespace BaseRevitConnector.TestHarness
{
    internal class Utilities
    {
        /// <summary>
        /// Creates a copy of the model with "_copy" appended to its name.
        /// </summary>
        /// <param name="originalModelPath">Full path to the original Revit file.</param>
        /// <returns>Full path to the copied Revit file, or null if the original file does not exist.</returns>
        internal static string GetCopyModel(string originalModelPath)
        {
            // Starts as an empty string, so a caught exception returns either empty or whatever
            // path had been built before the failure, never null; null is returned only when the
            // source file is missing.
            string copyModelPath = string.Empty;
            try
            {
                if (File.Exists(originalModelPath))
                {
                    string directory = Path.GetDirectoryName(originalModelPath);
                    string fileNameWithoutExt = Path.GetFileNameWithoutExtension(originalModelPath);
                    string extension = Path.GetExtension(originalModelPath);

                    // Construct the new file path
                    string newFileName = fileNameWithoutExt + "_copy" + extension;
                    // For example, C:\m\Tower.rvt becomes C:\m\Tower_copy.rvt in the same
                    // directory, and an earlier copy there is overwritten.
                    copyModelPath = Path.Combine(directory, newFileName);

                    // Copy the file to the new location
                    File.Copy(originalModelPath, copyModelPath, overwrite: true);

                    Console.WriteLine("Revit file copied successfully.");
                }
                else
                {
                    Console.WriteLine("Original file does not exist.");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Copy model exception:" + ex.Message);
                PluginEntry.Logger.Error(ex);
            }
            return copyModelPath;
        }

        /// <summary>
        /// Empties ApplicationData\RevitDocuments of top-level files and removes the folder only if
        /// nothing remains; subdirectories are never deleted, so their presence keeps the folder.
        /// </summary>
        internal static void DeleteDocumentFolder()
        {
            try
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string folderName = "RevitDocuments";
                
                string newFolderPath = Path.Combine(folderPath, folderName);

                // Check if the folder exists
                if (Directory.Exists(newFolderPath))
                {
                    if (Directory.Exists(newFolderPath))
                    {
                        string[] files = Directory.GetFiles(newFolderPath);

                        // A locked or protected file is reported and skipped so the remaining
                        // files are still attempted.
                        foreach (string file in files)
                        {
                            try
                            {
                                File.Delete(file);
                                Console.WriteLine($"Deleted: {file}");
                            }
                            catch (IOException)
                            {
                                Console.WriteLine($"Skipped (in use): {file}");
                            }
                            catch (UnauthorizedAccessException)
                            {
                                Console.WriteLine($"Skipped (no permission): {file}");
                            }
                        }

                        // Try deleting the folder if empty
                        try
                        {
                            // Rechecks the folder contents after the loop, because skipped files
                            // leave it non-empty and Directory.Delete without recursion would fail
                            // on a non-empty folder.
                            if (Directory.GetFiles(newFolderPath).Length == 0 && Directory.GetDirectories(newFolderPath).Length == 0)
                            {
                                Directory.Delete(newFolderPath);
                                Console.WriteLine("Folder deleted successfully.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Could not delete folder: {ex.Message}");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Folder does not exist.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-file and folder-delete handlers, such as resolving
                // the folder path, is logged instead of thrown.
                PluginEntry.Logger.Error("DeleteDocumentFolder " + ex?.ToString(), "DeleteDocumentFolder");
            }
        }
        
        /// <summary>
        /// Returns ApplicationData\RevitDocuments, creating it on first use; returns null only when
        /// resolving or creating the folder throws.
        /// </summary>
        internal static string? GetDocumentDirectory()
        {
            try
            {
                // Get the ApplicationData folder
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string folderName = "RevitDocuments";
                
                string newFolderPath = Path.Combine(folderPath, folderName);
                Console.WriteLine("DocumentPath Directory: " + newFolderPath); 

                // Check if the folder exists
                if (!Directory.Exists(newFolderPath))
                {
                    // Create the folder if it doesn't exist
                    Directory.CreateDirectory(newFolderPath);
                }
                return newFolderPath;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger.Error("GetDocumentDirectory " + ex?.ToString(), "GetDocumentDirectory");
            }
            return null;
        }

        /// <summary>
        /// Treats a file as in use when it cannot be opened for read-write with no sharing.
        /// FileNotFoundException is also an IOException, so a missing path reports true. The
        /// callers in Execute check File.Exists first. Other exceptions, such as
        /// UnauthorizedAccessException, propagate to the caller.
        /// </summary>
        internal static bool IsRevitFileInUse(string filePath)
        {
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    stream.Close(); // If we can open it exclusively, it's not in use
                    return false;
                }
            }
            catch (IOException)
            {
                // File is locked or being used by another process
                return true;
            }
        }

        /// <summary>
        /// Creates an isometric view named "3D" from the first three-dimensional ViewFamilyType
        /// inside its own transaction, returning true only when the view was created and the
        /// transaction reached Commit. If no such type exists, viewFamilyType is null, the
        /// exception is logged and false is returned without committing.
        /// </summary>
        internal static bool Create3DView(Document doc)
        {
            bool b = false;
            try
            {
                using (Transaction tranSaction = new Transaction(doc, "create 3D view"))
                {
                    tranSaction.Start();


                    ViewFamilyType viewFamilyType = new FilteredElementCollector(doc)
                            .OfClass(typeof(ViewFamilyType))
                            .ToElements()
                            .Cast<ViewFamilyType>()
                            .FirstOrDefault(vft => vft.ViewFamily == ViewFamily.ThreeDimensional);

                    View3D view3D = View3D.CreateIsometric(doc, viewFamilyType.Id);
                    if (view3D != null)
                    {
                        view3D.Name = "3D";
                        b = true;
                    }
                    
                    tranSaction.Commit();
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger.Error(ex);
            }
            return b;
        }
    }

    /// <summary>
    /// Carries inputs (ModelPath, DocumentAction) and outputs (Document, Exception,
    /// IsActiveViewSet) across an external-event round trip, because Revit calls Execute later on
    /// its own thread rather than returning values to the code that raised the event.
    /// </summary>
    public class DocumentHandler : Autodesk.Revit.UI.IExternalEventHandler
    {
        public string ModelPath
        {
            get;
            set;
        }

        public Autodesk.Revit.UI.UIDocument Document
        {
            get;
            private set;
        }

        public Exception Exception
        {
            get;
            private set;
        }

        public DocumentAction DocumentAction
        {
            get;
            set;
        }

        public bool IsActiveViewSet
        {
            get;
            set;
        }

        /// <summary>
        /// Runs in three stages in this order: produce a saved path, open and activate it, then
        /// pick an active 3D view. Each stage reads state written by the one before it.
        /// </summary>
        public void Execute(Autodesk.Revit.UI.UIApplication app)
        {
            try
            {
                // For New, a missing default template shows a dialog and returns early, leaving
                // ModelPath, Document and Exception unchanged.
                if (DocumentAction == DocumentAction.New)
                {
                    // Get the default project template
                    string templatePath = app.Application.DefaultProjectTemplate;
                    if (!File.Exists(templatePath))
                    {
                        Autodesk.Revit.UI.TaskDialog.Show("Revit API", $"Template file not found: {templatePath}");
                        return;
                    }

                    // Create a new project document using the default template
                    Document newDoc = app.Application.NewProjectDocument(templatePath);
                    if (newDoc != null)
                    {
                        // A freshly created project has no PathName, so it is saved as
                        // RevitDocuments\NewDocumentTest.rvt. An existing file there is deleted
                        // first when it is not locked, and SaveAs is still told to overwrite.
                        if (string.IsNullOrEmpty(newDoc.PathName))
                        {
                            string documentDirectory = Utilities.GetDocumentDirectory();
                            Console.WriteLine("DocumentPath Directory: " + documentDirectory);
                            string modelPath = Path.Combine(documentDirectory, "NewDocumentTest.rvt");
                            if (File.Exists(modelPath))
                            {
                                if (!Utilities.IsRevitFileInUse(modelPath))
                                {
                                    File.Delete(modelPath);
                                    PluginEntry.Logger.Information("File deleted successfully.", "Execute");
                                }
                                else
                                {
                                    PluginEntry.Logger.Information("File is in use and cannot be deleted.", "Execute");
                                }
                            }

                            //try saving the new project document
                            SaveAsOptions options = new SaveAsOptions
                            {
                                OverwriteExistingFile = true
                            };
                            newDoc.SaveAs(modelPath, options);
                            this.ModelPath = modelPath;
                        }
                        else
                        {
                            newDoc.Save();
                            this.ModelPath = newDoc.PathName;
                        }
                    }
                }


                // Get the currently active document.
                var activeDoc = app.ActiveUIDocument?.Document;
                // For Close, the first open document other than the active one is saved, and its
                // path becomes ModelPath. The reopen below therefore switches the UI to that
                // document before the old active one is closed.
                if (this.DocumentAction == DocumentAction.Close)
                {
                    // Find the first document that isn't the active one.
                    Document documentToClose = app.Application.Documents
                    .Cast<Document>()
                    .ToList()
                    .FirstOrDefault(doc => doc != activeDoc);

                    if (documentToClose != null)
                    {
                        if (string.IsNullOrEmpty(documentToClose.PathName))
                        {
                            string documentDirectory = Utilities.GetDocumentDirectory();
                            Console.WriteLine("DocumentPath Directory: " + documentDirectory);
                            // An unsaved document found here goes to a different file name,
                            // NewDocument.rvt, from the New branch, so the two branches do not
                            // share a target file.
                            string modelPath = Path.Combine(documentDirectory, "NewDocument.rvt");
                            if (File.Exists(modelPath))
                            {
                                if (!Utilities.IsRevitFileInUse(modelPath))
                                {
                                    File.Delete(modelPath);
                                    PluginEntry.Logger.Information("File deleted successfully.", "Execute");
                                }
                                else
                                {
                                    PluginEntry.Logger.Information("File is in use and cannot be deleted.", "Execute");
                                }
                            }
                            //try saving the new project document
                            SaveAsOptions options = new SaveAsOptions
                            {
                                OverwriteExistingFile = true
                            };
                            documentToClose.SaveAs(modelPath, options);
                            ModelPath = modelPath;
                        }
                        else
                        {
                            documentToClose.Save();
                            ModelPath = documentToClose.PathName;
                        }
                    }
                }
                
                // Runs for every action. For actions that neither branch above handles, ModelPath
                // must already have been set by the caller.
                this.Document = app.OpenAndActivateDocument(this.ModelPath);
                if (this.Document != null)
                {
                    if (this.DocumentAction == DocumentAction.Close)
                    {
                        // Wait until the new document is active.
                        while ( app.ActiveUIDocument == null || app.ActiveUIDocument?.Document.PathName != Document.Document.PathName)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    app.ActiveUIDocument.RefreshActiveView();
                }
                
                // Close the project tab if the DocumentAction property is set to "Close"
                if (this.DocumentAction == DocumentAction.Close && activeDoc != null)
                {
                    // Passes false, so the previously active document closes without saving its
                    // changes.
                    activeDoc.Close(false);
                }
                //Create3DView for 3D REST API call to invoke.
                Document currentDoc = app.ActiveUIDocument?.Document;
                if (currentDoc != null && currentDoc.IsFamilyDocument == false)  // Only create 3D view for project document
                {
                    View3D view3D = new FilteredElementCollector(currentDoc).
                            OfClass(typeof(View3D)).
                            Cast<View3D>().FirstOrDefault(v => v.IsTemplate == false && v.Name == "{3D}");
                    if (view3D == null)
                    {
                        if (this.DocumentAction == DocumentAction.New)
                        {
                            Utilities.Create3DView(currentDoc);
                            view3D = new FilteredElementCollector(currentDoc).
                            OfClass(typeof(View3D)).
                            Cast<View3D>().FirstOrDefault(v => v.IsTemplate == false && v.Name == "3D");
                        }
                    }
                    // IsActiveViewSet stays false when neither a "{3D}" nor a newly created "3D"
                    // view is found, for example with Close on a model lacking "{3D}".
                    if (view3D != null)
                    {
                        app.ActiveUIDocument.ActiveView = view3D;
                        this.IsActiveViewSet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exception is set only here, so a caller sees null both on success and on the
                // missing-template early return.
                this.Exception = ex;
                PluginEntry.Logger.Error("Document processing:" + ex.Message + ex.StackTrace.ToString(), "Execute");
            }
        }

        /// <summary>
        /// Clears inputs and results so a stale ModelPath or Exception from a previous event cannot
        /// leak into the next run. DocumentAction is left as it was.
        /// </summary>
        internal void Reset()
        {
            try
            {
                this.ModelPath = null;
                this.Document = null;
                this.Exception = null;
                this.IsActiveViewSet = false;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns the fixed identifier Revit requests from an external event handler.
        /// </summary>
        public string GetName()
        {
            return "DocumentHandler";
        }
    }

}
