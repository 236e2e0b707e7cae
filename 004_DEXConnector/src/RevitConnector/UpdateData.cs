/*
 * Applies one scripted edit to the active Revit document. The edit is chosen by a mode string:
 * adding, deleting and moving elements; setting instance parameters; setting type parameters; or
 * deleting parameter bindings and changing parameter values. ModifyData runs the chosen edit in
 * one transaction, then saves the document and rebuilds the shared open-document list in
 * Utilities. The helper methods find their targets with FilteredElementCollector, taking the first
 * wall, door or window and falling back to other elements. AddSharedParameter points the
 * application's shared parameter file at a given path for a while and defines four typed
 * parameters. It binds them to Walls, Doors and Windows, sets values on one element, and then
 * restores the original file name.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitConnector;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;

[Transaction(TransactionMode.Manual)]
internal class UpdateData
{

    /// <summary>
    /// This is the root folder under which the shared parameter file path is built in the two
    /// parameter modes.
    /// </summary>
    private string sharedParameterRootPath;
    public UpdateData(string sharedParameterRootPath)
    {
        this.sharedParameterRootPath = sharedParameterRootPath;
    }
    public bool ModifyData(UIApplication application,string updateVersion)
    {
        try
        {
            // The document-changed flag stays on during the whole edit and save, and the finally
            // block turns it off again, even when the method returns false.
            PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
            Document doc = application.ActiveUIDocument.Document;
            Autodesk.Revit.ApplicationServices.Application application1=application.Application;
            // All edits for one mode share this single transaction. If an exception escapes before
            // Commit, disposing the uncommitted transaction rolls back the changes.
            using (var transaction = new Transaction(doc, "Update data"))
            {
                transaction.Start();

                // Modes are compared in lower case, so "Element" and "ELEMENT" both match. An
                // unknown mode makes no edit, but it still commits, saves and refreshes the
                // document list.
                if (updateVersion.ToLower() == "element")
                {
                    // Create wall
                    CreateWall(doc);
                    // Delete family instance
                    DeleteFamilyInstanceElement(doc);

                    // Move a family instance
                    MoveElement(doc);

                }
                if (updateVersion.ToLower() == "instanceparameter")
                {

                    // Get elements
                    var (elementWall, elementDoor, elementWindow) = GetElements(doc, false);
                    // The shared parameter file is expected at sharedParameterRootPath, in the
                    // subfolder "SharedParmaeters", as "RevitConnector.txt". It is created there
                    // if it is missing.
                    string sharedParameterPath = System.IO.Path.Combine(sharedParameterRootPath, "SharedParmaeters", "RevitConnector.txt");

                    // Create shared parameters
                    new AddSharedParameter().CreateSharedParameters(sharedParameterPath, application1, doc, elementWall);
                    //1. instance parameter
                    UpdateInstanceParameter(doc, elementWall);

                    // 2. Door parameters
                    UpdateParameter(elementDoor, doc);

                }
                if (updateVersion.ToLower() == "typeparameter")
                {
                    // Get type elements
                    var (elementWall, elementDoor, elementWindow) = GetElements(doc, true);
                    string sharedParameterPath = System.IO.Path.Combine(sharedParameterRootPath, "SharedParmaeters", "RevitConnector.txt");

                    // Create shared parameters to the type element
                    new AddSharedParameter().CreateSharedParameters(sharedParameterPath, application1, doc, elementWall, isInstance: false);

                    //2. Type parameter
                    UpdateParameter(elementDoor, doc);

                }

                if (updateVersion.ToLower() == "generic")
                {
                    // Get elements
                    var (elementWall, elementDoor, elementWindow) = GetElements(doc, false);
                    //1. delete an instance parameter from the instance
                    if (elementWall != null)
                    {
                        // This removes the document bindings of every parameter on the wall
                        // instance.
                        DeleteParameter(doc, elementWall);
                    }

                    //2. detete an type parameter from the instance
                    if (elementWall != null && doc?.GetElement(elementWall.GetTypeId()) is Element wallType)
                    {
                        // The same removal is repeated on the wall's type element, so type-bound
                        // parameters are unbound as well.
                        DeleteParameter(doc, wallType);
                    }

                    // delete a family instance (ie. window)
                    DeleteElement(doc);

                    // Modify value of a shared parameter and project parameter
                    ModifyParameter(doc);

                }

                transaction.Commit();
            }
            // The save runs only after the transaction has closed. Any exception here lands in the
            // catch block and makes the method return false.
            doc.Save();
            // The open-document list is cleared and rebuilt from every document the application
            // now has open, each one wrapped in a RevitDocument.
            Utilities.ClearOpenDocuments();
            var documents = application.Application.Documents.Cast<Document>().ToList();
            foreach (var document in documents)
            {
                Utilities.AddOpenDocument(new RevitDocument(document));
            }
            return true;
        }
        catch (Exception ex)
        {
            PluginEntry.Logger?.Error(ex);
            return false;
        }
        finally
        {
            PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
        }
    }


    /// <summary>
    /// Returns the first wall, the first door family instance and the first window family instance;
    /// any of them may be null.
    /// </summary>
    private (Element, Element, Element) GetElements(Document doc, bool isTypeElement = false)
    {
        var wall = new FilteredElementCollector(doc).OfClass(typeof(Wall)).FirstOrDefault();
        var doorElement = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Doors).FirstOrDefault();
        var windowElement = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Windows).FirstOrDefault();

        // The generic fallback runs only when all three lookups failed, and it takes the first
        // non-type elements in collector order. For example, with two such elements the wall and
        // door slots are filled and the window slot stays null.
        if (wall == null && doorElement == null && windowElement == null)
        {
            var elements = new FilteredElementCollector(doc).WhereElementIsNotElementType().ToList();
            if (elements.Count >= 3)
            {
                wall = elements[0];
                doorElement = elements[1];
                windowElement = elements[2];
            }
            else if (elements.Count == 2)
            {
                wall = elements[0];
                doorElement = elements[1];
            }
            else if (elements.Count == 1)
            {
                wall = elements[0];
            }
        }

        // In type mode each found element is replaced by its type element. An element with no type
        // gives an invalid id, so its slot becomes null.
        if (isTypeElement)
        {
            var wallType = wall != null ? doc?.GetElement(wall.GetTypeId()) : null;
            var doorType = doorElement != null ? doc?.GetElement(doorElement.GetTypeId()) : null;
            var windowType = windowElement != null ? doc?.GetElement(windowElement.GetTypeId()) : null;
            wall = wallType;
            doorElement = doorType;
            windowElement = windowType;
        }

        return (wall, doorElement, windowElement);
    }
    /// <summary>
    /// Deletes the first window instance. If there is no window, it deletes the first family
    /// instance of any category. If there is none at all, nothing changes.
    /// </summary>
    private void DeleteElement(Document doc)
    {
        var doorElement = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Windows).FirstOrDefault();
        if (doorElement == null)
        {
            doorElement = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).FirstOrDefault();
        }
        if (doorElement != null)
        {
            doc.Delete(doorElement.Id);
        }
    }
    /// <summary>
    /// Without an element, this uses the first wall, then the first non-type element, and returns
    /// if the document has neither.
    /// </summary>
    private void UpdateParameter(Element? element, Document? doc = null)
    {
        if (element is null)
        {
            var wallElement = new FilteredElementCollector(doc).OfClass(typeof(Wall)).FirstOrDefault();
            if (wallElement == null)
            {
                wallElement = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault();
            }
            element = wallElement;
        }
        if (element is null)
        {
            return;
        }
        var parameterSet = element.Parameters;
        bool textParamUpdated = false, intParamUpdated = false, doubleParamUpdated = false, boolParamUpdated = false;
        // Only writable parameters that already hold a value are changed: the first string, the
        // first double (set to 10.54512) and the first integer (set to 2). Each flag records what
        // Set returned, so if one Set fails, the next parameter of that storage type is tried.
        // ElementId parameters are left alone.
        foreach (Parameter param in parameterSet)
        {
            if (!param.IsReadOnly && param.HasValue)
            {
                switch (param.StorageType)
                {
                    case StorageType.String:
                        if (!textParamUpdated) textParamUpdated = param.Set("0q69lF83X65vuO5PXJfXpH");
                        break;
                    case StorageType.Double:
                        if (!doubleParamUpdated) doubleParamUpdated = param.Set(10.54512);
                        break;
                    case StorageType.Integer:
                        if (!intParamUpdated) intParamUpdated = param.Set(2);
                        break;
                    default:
                        break;
                }
                if (textParamUpdated && doubleParamUpdated && intParamUpdated && boolParamUpdated) break;
            }
        }
    }
    /// <summary>
    /// Sets the element's wall height to 10 in Revit internal length units. Any exception is
    /// swallowed, so a failure here does not stop the transaction.
    /// </summary>
    private void UpdateInstanceParameter(Document doc,Element element)
    {
        try
        {
            // Update Wall Height
            if (element != null)
            {
                UpdateWallHeight(doc, element.Id, 10);
            }
        }
        catch { }
    }
    /// <summary>
    /// Picks the first window instance, or else the first family instance of any kind, and moves it
    /// 20 units along X. In element mode this runs after the door deletion, so a document whose
    /// only family instance was that door has nothing left to move.
    /// </summary>
    private void MoveElement(Document doc)
    {
        var doorElement = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Windows).FirstOrDefault();
        if (doorElement == null)
        {
            doorElement = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().FirstOrDefault();
        }
        if (doorElement != null)
        {
            MoveElement(doc, doorElement.Id, new XYZ(20, 00, 00));
        }
    }
    /// <summary>
    /// Deletes the first door instance, or else the first family instance of any kind. Errors are
    /// ignored.
    /// </summary>
    private static void DeleteFamilyInstanceElement(Document doc)
    {
        try
        {
            // Delete door
            var furniture = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Doors).Cast<FamilyInstance>().FirstOrDefault();
            if (furniture == null)
            {
                furniture = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().FirstOrDefault();
            }
            if (furniture != null)
            {
                doc.Delete(furniture.Id);
            }
        }
        catch { }
    }

    /// <summary>
    /// Ids that are not walls are skipped. Curtain walls are skipped too, even when they have the
    /// unconnected-height parameter. The method returns true in every case.
    /// </summary>
    private bool UpdateWallHeight(Document doc, ElementId wallId, double newHeight)
    {
        var element = doc.GetElement(wallId) as Wall;
        if (element is Wall wall)
        {
            WallType wallType = wall.WallType;
            Parameter heightParam = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM);
            if (heightParam != null)
            {
                if (!wallType.Kind.Equals(WallKind.Curtain))
                    heightParam.Set(newHeight);
            }
        }
        return true;
    }
    /// <summary>
    /// The move happens only if the id still resolves to an element. The return value is true
    /// either way.
    /// </summary>
    private bool MoveElement(Document doc, ElementId elementId, XYZ translation)
    {
        var element = doc.GetElement(elementId);
        if (element != null)
        {
            ElementTransformUtils.MoveElement(doc, elementId, translation);
        }
        return true;
    }
    /// <summary>
    /// Draws a 10-unit non-structural wall along X from the origin on the first Level found. When
    /// there is no level, or Wall.Create fails, the exception is swallowed and null is returned.
    /// </summary>
    private Wall CreateWall(Document doc)
    {
        try
        {
            var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().FirstOrDefault();
            if (level == null)
                throw new Exception("No level found in document");
            var line = Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            return Wall.Create(doc, line, level.Id, false);
        }
        catch { }
        return null;
    }
    /// <summary>
    /// Works on the first wall, or else the first non-type element. Parameters are looked up by
    /// name, and each one is written only if it exists and is not read-only: IfcGUID gets a fixed
    /// string, Unconnected Height gets 120.4532, Export to IFC gets 1 and Room Bounding gets 2.
    /// </summary>
    private void ModifyParameter(Document doc)
    {
        var element = new FilteredElementCollector(doc).OfClass(typeof(Wall)).FirstOrDefault();
        if (element == null)
        {
            element = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault();
        }
        if (element is null)
        {
            return;
        }

        Parameter? ifcGuidParam = element.LookupParameter("IfcGUID");
        Parameter? unconnectedHeightParam = element.LookupParameter("Unconnected Height");
        Parameter? roomBoundingParam = element.LookupParameter("Room Bounding");
        Parameter? ifcExportAsParam = element.LookupParameter("Export to IFC");
        if (ifcGuidParam != null && !ifcGuidParam.IsReadOnly)
        {
            ifcGuidParam.Set("1q69lF83X65vuO5PXJfXpH");
        }
        if (unconnectedHeightParam != null && !unconnectedHeightParam.IsReadOnly)
        {
            unconnectedHeightParam.Set(120.4532);
        }
        if (ifcExportAsParam != null && !ifcExportAsParam.IsReadOnly)
        {
            ifcExportAsParam.Set(1);
        }
        if (roomBoundingParam != null && !roomBoundingParam.IsReadOnly)
        {
            roomBoundingParam.Set(2);
        }
    }
    /// <summary>
    /// With no element given, this picks the first wall, or else the first non-type element.
    /// </summary>
    private void DeleteParameter(Document doc, Element element = null)
    {
        try
        {
            // Get a wall element
            if (element == null)
            {
                var element1 = new FilteredElementCollector(doc).OfClass(typeof(Wall)).FirstOrDefault();
                if (element1 == null)
                {
                    element1 = new FilteredElementCollector(doc).WhereElementIsNotElementType().FirstOrDefault();
                }
                element = element1;
            }
            if (element is null)
            {
                return;
            }
            // Each parameter's definition is removed from the document's ParameterBindings.
            // Built-in parameters have no binding there. Any exception silently ends the loop for
            // the remaining parameters.
            foreach (Parameter param in element.Parameters)
            {
                if (param != null)
                {
                    var paramID = param.GetTypeId();
                    var id = paramID.TypeId;
                    var pDef = param.Definition;
                    doc.ParameterBindings.Remove(pDef);
                }
            }
        }
        catch { }
    }
}

public class AddSharedParameter
{
    /// <summary>
    /// This flag belongs to each instance. UpdateData creates a new AddSharedParameter on every
    /// call, so initialization runs again each time.
    /// </summary>
    private bool isInitializedSharedParameters;
    /// <summary>
    /// Makes sure the folder and the file exist, opens the file through Revit and adds the
    /// "RevitConnector" group if it is missing. The application's original shared parameter file
    /// name is always put back.
    /// </summary>
    private void InitializeSharedParameters(string sharedParameterPath, Autodesk.Revit.ApplicationServices.Application application)
    {
        var fileInfo = new System.IO.FileInfo(sharedParameterPath);
        if (!fileInfo.Directory.Exists)
        {
            fileInfo.Directory.Create();
        }
        string originalSharedParameterPath = application.SharedParametersFilename;
        try
        {
            if (System.IO.File.Exists(sharedParameterPath))
            {
                application.SharedParametersFilename = sharedParameterPath;
            }
            else
            {
                // The stream returned by File.Create is closed at once, so the empty file is not
                // held open when Revit opens it.
                System.IO.File.Create(sharedParameterPath).Close();
                application.SharedParametersFilename = sharedParameterPath;
            }
            DefinitionFile file = application.OpenSharedParameterFile();
            if (file.Groups["RevitConnector"] == null)
            {
                file.Groups.Create("RevitConnector");
            }
            // The flag is set only after success. A failed initialization is logged and tried
            // again on the next call.
            isInitializedSharedParameters = true;
        }
        catch (Exception ex)
        {
            PluginEntry.Logger?.Error(ex);
        }
        finally
        {
            application.SharedParametersFilename = originalSharedParameterPath;
        }

    }
    public void CreateSharedParameters(string sharedParameterPath, Autodesk.Revit.ApplicationServices.Application application, Document document, Element element, bool isInstance = true)
    {
        if (!isInitializedSharedParameters)
        {
            InitializeSharedParameters(sharedParameterPath, application);
        }
        string originalSharedParameterPath = application.SharedParametersFilename;
        try
        {
            application.SharedParametersFilename = sharedParameterPath;
            DefinitionFile definitionFile = application.OpenSharedParameterFile();
            // The group is looked up under the name "BuiltInParameterGroup.INVALID" first, and the
            // "RevitConnector" group made during initialization is the fallback.
            var paramGroup = definitionFile.Groups["BuiltInParameterGroup.INVALID"];
            if (paramGroup == null)
            {
                paramGroup = definitionFile.Groups["RevitConnector"];
            }

            var textSharedParameterName = "TextInstanceParam";
            var intSharedParameterName = "IntInstanceParam";
            var boolSharedParameterName = "BoolInstanceParam";
            var doubleSharedParameterName = "NumberInstanceParam";
            // Type mode uses a separate set of names, so instance and type parameters are distinct
            // definitions in the same group.
            if (!isInstance)
            {
                textSharedParameterName = "TextTypeParam";
                intSharedParameterName = "IntTypeParam";
                boolSharedParameterName = "BoolTypeParam";
                doubleSharedParameterName = "NumberTypeParam";
            }

            ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(textSharedParameterName, SpecTypeId.String.Text);
            // If any Create call fails, the remaining creations are skipped silently. The bindings
            // below look definitions up by name, so definitions already in the file from an
            // earlier run are still used.
            try
            {
                paramGroup.Definitions.Create(options);
                options = new ExternalDefinitionCreationOptions(intSharedParameterName, SpecTypeId.Int.Integer);

                paramGroup.Definitions.Create(options);
                options = new ExternalDefinitionCreationOptions(boolSharedParameterName, SpecTypeId.Boolean.YesNo);

                paramGroup.Definitions.Create(options);
                options = new ExternalDefinitionCreationOptions(doubleSharedParameterName, SpecTypeId.Number);

                paramGroup.Definitions.Create(options);
            }
            catch { }

            // Categories are matched by their display names.
            List<string> targetCategories = new List<string> { "Walls", "Doors", "Windows" };
            try
            {
                var selectedCategories = GetCategories(document, targetCategories);
                CategorySet catSet = application.Create.NewCategorySet();
                foreach (Category category in selectedCategories)
                {
                    catSet.Insert(category);
                }
                Binding binding = null;
                // Instance mode binds each parameter to every element of the chosen categories.
                // Type mode binds it to their types.
                if (isInstance)
                {
                    binding = application.Create.NewInstanceBinding(catSet);
                }
                else
                {
                    binding = application.Create.NewTypeBinding(catSet);
                }
                var map = document.ParameterBindings;
                var textDefinitionBinding = paramGroup.Definitions[textSharedParameterName];
                var intDefinitionBinding = paramGroup.Definitions[intSharedParameterName];
                var boolDefinitionBinding = paramGroup.Definitions[boolSharedParameterName];
                var doubleDefinitionBinding = paramGroup.Definitions[doubleSharedParameterName];

                // The same binding object is shared by all four definitions. Insert returns false
                // when nothing is inserted, and that case is only logged at debug level, not
                // treated as an error.
                var textBind = map.Insert(textDefinitionBinding, binding);
                var intBind = map.Insert(intDefinitionBinding, binding);
                var boolBind = map.Insert(boolDefinitionBinding, binding);
                var doubleBind = map.Insert(doubleDefinitionBinding, binding);

                if (!textBind)
                {
                    PluginEntry.Logger?.Debug("parameter binding is failed for " + textSharedParameterName, nameof(this.CreateSharedParameters));
                }
                if (!intBind)
                {
                    PluginEntry.Logger?.Debug("parameter binding is failed for " + intSharedParameterName, nameof(this.CreateSharedParameters));
                }
                if (!boolBind)
                {
                    PluginEntry.Logger?.Debug("parameter binding is failed for " + boolSharedParameterName, nameof(this.CreateSharedParameters));
                }
                if (!doubleBind)
                {
                    PluginEntry.Logger?.Debug("parameter binding is failed for " + doubleSharedParameterName, nameof(this.CreateSharedParameters));
                }

                // Once bound, the new parameters are found on the given element by name, and each
                // is set only when it is user-modifiable. The yes/no parameter is set to 0, which
                // means no.
                if (element != null)
                {
                    // Set string parameter
                    Parameter textParam = element.LookupParameter(textSharedParameterName);
                    if (textParam != null && textParam.UserModifiable)
                    {
                        textParam.Set("My Custom Value");
                    }

                    Parameter intParam = element.LookupParameter(intSharedParameterName);
                    if (intParam != null && intParam.UserModifiable)
                    {
                        intParam.Set(2);
                    }

                    Parameter boolParam = element.LookupParameter(boolSharedParameterName);
                    if (boolParam != null && boolParam.UserModifiable)
                    {
                        boolParam.Set(0);
                    }

                    Parameter doubleParam = element.LookupParameter(doubleSharedParameterName);
                    if (doubleParam != null && doubleParam.UserModifiable)
                    {
                        doubleParam.Set(5.0124554);
                    }
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }
        catch (Exception ex)
        {
            PluginEntry.Logger?.Error(ex);
        }
        finally
        {
            // The application's original shared parameter file name is restored whether or not the
            // steps above succeeded.
            application.SharedParametersFilename = originalSharedParameterPath;
        }
    }
    /// <summary>
    /// Returns the document categories whose names are in the list, in the document's own category
    /// order.
    /// </summary>
    private List<Category> GetCategories(Document document, List<string> categories)
    {
        var selectedCategories = document.Settings.Categories.Cast<Category>().Where(n => categories.Contains(n.Name)).ToList();
        if (categories.Count != selectedCategories.Count)
        {
            categories.Except(selectedCategories.Select(n => n.Name));
        }
        return selectedCategories;
    }
    /// <summary>
    /// If no shared parameter file is configured, an empty SharedParameters.txt is written to the
    /// temp folder and kept as the application's file; any earlier file of that name is
    /// overwritten. The method then gets or creates the "CustomParams" group and the text
    /// definition "WallCode", and binds it as an instance parameter to Walls. It runs its own
    /// transaction, so it cannot be called while another transaction on the document is open.
    /// </summary>
    public void AddSharedParamToWalls(Document doc, UIApplication uiapp)
    {
        var app = uiapp.Application;
        if (string.IsNullOrEmpty(app.SharedParametersFilename))
        {
            string tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SharedParameters.txt");
            System.IO.File.WriteAllText(tempFile, "");
            app.SharedParametersFilename = tempFile;
        }
        DefinitionFile defFile = app.OpenSharedParameterFile();
        DefinitionGroup defGroup = defFile.Groups["CustomParams"] ?? defFile.Groups.Create("CustomParams");
        ExternalDefinitionCreationOptions defOptions = new ExternalDefinitionCreationOptions("WallCode", SpecTypeId.String.Text);
        ExternalDefinition? myDef = (defGroup.Definitions["WallCode"] as ExternalDefinition) ?? (defGroup.Definitions.Create(defOptions) as ExternalDefinition);
        CategorySet catSet = new CategorySet();
        catSet.Insert(doc.Settings.Categories[BuiltInCategory.OST_Walls]);
        using (Transaction trans = new Transaction(doc, "Add Shared Parameter"))
        {
            trans.Start();
            ForgeTypeId nullId = null;
            Binding binding = new InstanceBinding(catSet);
            doc.ParameterBindings.Insert(myDef, binding, nullId);
            trans.Commit();
        }
    }
}
