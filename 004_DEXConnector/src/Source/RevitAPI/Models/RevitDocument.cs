/*
 * Adapts one Revit document to the connector's IRevitDocument interface. Most members pass
 * straight through to the wrapped native document, converting between native ids, points and views
 * and the connector's wrapper types. Import and Update bring exchange data in through the
 * document's FDX calls and turn any exception into an empty id list. ImportInFamily and
 * UpdateInFamily import STEP or OBJ files and can move them so their combined bounding-box center
 * sits at the origin; the update also copies writable parameter values from the old geometry to
 * the new, then swaps the exchange map entries and deletes the old elements. Only the visibility
 * toggle opens its own transaction, so callers of the other modifying members must already have
 * one open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DataExchange.Core;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
  /// <summary>
  /// Wrapper of Revit API Document class for convenience adapt.
  /// </summary>
  internal class RevitDocument : IRevitDocument, IEquatable<IRevitDocument>
  {
    /// <summary>
    /// Every member reads or writes through this native document. It is assigned once in the
    /// constructor, never replaced, and GetNativeElement hands it back out.
    /// </summary>
    private readonly Autodesk.Revit.DB.Document _document;
    /// <summary>
    /// Keeps a reference to the caller's document, not a copy, so the wrapper always reflects that
    /// document's current state.
    /// </summary>
    public RevitDocument(Autodesk.Revit.DB.Document document)
    {
      _document = document;
    }

    /// <summary>
    /// These properties read the native document on every access and cache nothing.
    /// </summary>
    public string Title => _document.Title;
    public string PathName => _document.PathName;
    public bool IsModified => _document.IsModified;
    public bool IsModifiable => _document.IsModifiable;
    public bool IsReadOnlyFile => _document.IsReadOnlyFile;
    
    /// <summary>
    /// Gets the unique ID of the project information, which serves as a more
    /// reliable identifier than PathName for detached models that share the same path.
    /// Returns null if no document is open.
    /// </summary>
    public string ProjectInformationUniqueId => _document?.ProjectInformation?.UniqueId;
    /// <summary>
    /// Builds a new RevitView wrapper on each access, so two reads give two distinct wrapper
    /// objects.
    /// </summary>
    public IRevitView ActiveView => new RevitView(_document.ActiveView);
    public bool IsWorkshared => _document.IsWorkshared;
    public bool IsFamilyDocument => _document.IsFamilyDocument;

    /// <summary>
    /// Counts the document as saved only when PathName is neither null nor empty.
    /// </summary>
    public bool IsDocumentSaved() => !string.IsNullOrEmpty(_document.PathName);
    public void Save() => _document.Save();

    public void DocumentSaveAs() => _document.DocumentSaveAs();
    /// <summary>
    /// Unwraps the id and asks the document for the element. A hit goes through WrapElement, so
    /// views come back as view wrappers; an unknown id gives null.
    /// </summary>
    public IRevitElement GetElement(IRevitElementId elementId)
    {
      var native = elementId.GetNativeElement<Autodesk.Revit.DB.ElementId>();
      Autodesk.Revit.DB.Element element = _document.GetElement(native);
      return element is null ? null : WrapElement(element);
    }

    /// <summary>
    /// Wraps the raw number and reuses the overload above, so 12345 is looked up as
    /// RevitElementId(12345).
    /// </summary>
    public IRevitElement GetElement(long elementId)
    {
      var id = new RevitElementId(elementId);
      return GetElement(id);
    }

    public void Regenerate() => _document.Regenerate();
    public void Delete(IRevitElementId elementId)
    {
      var native = elementId.GetNativeElement<Autodesk.Revit.DB.ElementId>();
      _document.Delete(native);
    }

    /// <summary>
    /// Any exception from unwrapping the options or from the native export is caught and reported
    /// as false, the same value as an export that ran and returned false.
    /// </summary>
    public bool Export(string exchangeUrl, IRevitFDXExportOptions options)
    {
      try
      {
        return _document.Export(exchangeUrl, options.GetNativeElement<Autodesk.Revit.DB.FDXExportOptions>());
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// The options object is given this wrapper as its document.
    /// </summary>
    public IRevitFDXImportOptions CreateFDXImportOptions() => new RevitFDXImportOptions(this);

    /// <summary>
    /// The argument checks throw inside the try, so they are caught below: an empty URL or null
    /// options produces an empty list, not an exception.
    /// </summary>
    public IList<IRevitElementId> Import(string exchangeUrl, IRevitFDXImportOptions options)
    {
      try
      {
        if (string.IsNullOrEmpty(exchangeUrl))
          throw new ArgumentException("Exchange URL is required", nameof(exchangeUrl));
        if (options == null)
          throw new ArgumentException("Import options are required", nameof(options));

        var nativeOptions = options.GetNativeElement<Autodesk.Revit.DB.FDXImportOptions>();
        var nativeIds = _document.Import(exchangeUrl, nativeOptions);

        var ielementIds = new List<IRevitElementId>();
        // A null result from the native import is treated as no elements imported.
        if (nativeIds != null)
        {
          foreach (var nativeId in nativeIds)
            ielementIds.Add(new RevitElementId(nativeId));
        }

        return ielementIds;
      }
      catch (Exception)
      {
        // Every failure ends here, argument checks included, so callers see an empty list for
        // "nothing imported" and for "import failed" alike.
        return new List<IRevitElementId>();
      }
    }

    /// <summary>
    /// Each key of exchangeFiles is an exchange id, and its value lists the file paths for that
    /// exchange. Each STEP or OBJ file is imported into the active graphical view, unpinned, and
    /// paired with its key. The returned center is null when centering was not asked for, nothing
    /// was imported, or no imported element had a bounding box.
    /// </summary>
    public (List<(IRevitElementId iElementId, string exchangeId)> newElementIds, IXYZProxy exchangeGeometryCenter) ImportInFamily(Dictionary<string, List<string>> exchangeFiles, bool centerAtOrigin = false)
    {
      var ielementIdPairs = new List<(IRevitElementId iElementId, string exchangeId)>();

      foreach (var kvp in exchangeFiles)
      {
          foreach (var file in kvp.Value)
          {
              var fileInfo = new System.IO.FileInfo(file);
              // The extension test is ordinal and case-sensitive, so a file named part.STP takes
              // the unsupported branch and is skipped.
              if (fileInfo.Extension == ".step" || fileInfo.Extension == ".stp")
              {
                  var nativeId = _document.Import(file, new Autodesk.Revit.DB.STEPImportOptions(), _document.GetActiveGraphicalView());
                  // Imported elements are unpinned here. UpdateInFamily leaves its new imports as
                  // the import returns them.
                  _document.GetElement(nativeId).Pinned = false;
                  ielementIdPairs.Add((new RevitElementId(nativeId), kvp.Key));
              }
              else if (fileInfo.Extension == ".obj")
              {
                  var nativeId = _document.Import(file, new Autodesk.Revit.DB.OBJImportOptions(), _document.GetActiveGraphicalView());
                  _document.GetElement(nativeId).Pinned = false;
                  ielementIdPairs.Add((new RevitElementId(nativeId), kvp.Key));
              }
              else
              {
                  // Skip unsupported extensions
                  PluginEntry.Logger?.Warning($"Unsupported file format: {fileInfo.Extension} for file {fileInfo.Name}. Skipping import.", "ImportInFamily");
                  continue;
              }
          }
      }

      // Calculate and apply centering offset if requested
      IXYZProxy centerPoint = null;
      // Centering needs both the flag and at least one imported element; otherwise centerPoint
      // stays null.
      if (centerAtOrigin && ielementIdPairs.Count > 0)
      {
        // Get all imported element IDs
        var allImportedIds = ielementIdPairs.Select(p => p.iElementId).ToList();
        
        // Calculate bounding box center
        centerPoint = GetElementsBoundingBoxCenter(allImportedIds);
        
        if (centerPoint != null)
        {
          // Move elements so that their bounding box center is at world origin (0,0,0)
          var originPoint = new XYZProxy(0, 0, 0);
          // Moves by origin minus center. A center of (10, 4, 2) becomes a move of (-10, -4, -2).
          // The returned center is the position before the move.
          TransformElements(allImportedIds, centerPoint, originPoint);
        }
      }

      return (ielementIdPairs, centerPoint);
    }

    /// <summary>
    /// Re-import specific exchange files and swap in-place in an already-loaded Family.
    /// </summary>
    public List<(IRevitElementId iElementId, string exchangeId)> UpdateInFamily(
        string exchangeId, Dictionary<string, List<string>> exchangeFiles, bool centerAtOrigin = false)
    {
        // 1. Load old exchange entries
        var oldExchangeEntries = this.GetFamilyElementExchangeMap(exchangeId);

        // 2. Gather parameter data from old elements
        var parameterValuesMap = new Dictionary<string, List<(RevitStorageType type, string name, object value, bool isType)>>();
        // The snapshot is keyed by exchange id, the map entry's value. When several old elements
        // share one exchange id, the last one read overwrites the earlier ones.
        foreach (var oldEntry in oldExchangeEntries)
        {
            // The entry key is the element id number and is rebuilt into a native ElementId.
            var oldElement = _document.GetElement(new Autodesk.Revit.DB.ElementId(oldEntry.Key));
            // Old elements that no longer exist contribute no parameter values.
            if (oldElement == null) continue;
            parameterValuesMap[oldEntry.Value] = GetElementParameters(oldElement);
        }

        // 3. Import new geometry
        var newIdPairs = new List<(IRevitElementId iElementId, string exchangeId)>();
        // Same extension handling as ImportInFamily, including case-sensitive matching, but the
        // new elements are not unpinned.
        foreach (var kvp in exchangeFiles)
        {
            foreach (var file in kvp.Value)
            {
                var fileInfo = new System.IO.FileInfo(file);
                if (fileInfo.Extension == ".step" || fileInfo.Extension == ".stp")
                {
                    var nativeId = _document.Import(file, new Autodesk.Revit.DB.STEPImportOptions(), _document.GetActiveGraphicalView());
                    newIdPairs.Add((new RevitElementId(nativeId), kvp.Key));
                }
                else if (fileInfo.Extension == ".obj")
                {
                    var nativeId = _document.Import(file, new Autodesk.Revit.DB.OBJImportOptions(), _document.GetActiveGraphicalView());
                    newIdPairs.Add((new RevitElementId(nativeId), kvp.Key));
                }
                else
                {
                    PluginEntry.Logger?.Warning($"Unsupported file format: {fileInfo.Extension} for file {fileInfo.Name}. Skipping import.", "UpdateInFamily");
                }
            }
        }

        // Centre the new geometry at the origin when asked, as ImportInFamily does when the family is created
        var newIds = newIdPairs.Select(p => p.iElementId).ToList();
        // The center is taken over the new imports only and is not returned. For a center of (2,
        // 0, 1) the elements move by (-2, 0, -1).
        var center = centerAtOrigin && newIds.Count > 0 ? GetElementsBoundingBoxCenter(newIds) : null;
        if (center != null)
            TransformElements(newIds, center, new XYZProxy(0, 0, 0));

        // 4. Apply parameters to new elements
        foreach (var newPair in newIdPairs)
        {
            // Rebuilds the native id from the wrapper's numeric Value.
            var newElement = _document.GetElement(new Autodesk.Revit.DB.ElementId(newPair.iElementId.Value));
            // Every new element of an exchange receives that exchange's whole value list.
            // Exchanges with no surviving old element keep the fresh import's values.
            if (newElement != null && parameterValuesMap.TryGetValue(newPair.exchangeId, out var parameters))
                SetElementParameters(newElement, parameters);
        }

        // 5. Replace exchange entries
        this.RemoveFamilyElementExchangeMap(exchangeId);
        // The map is rewritten before the old geometry is deleted, so by the deletion step it
        // lists only the new ids.
        this.SaveFamilyElementExchangeMap(exchangeId, newIdPairs);

        // 6. Delete old pinned geometry
        foreach (var oldEntry in oldExchangeEntries)
        {
            var oldId = new Autodesk.Revit.DB.ElementId(oldEntry.Key);
            var oldElement = _document.GetElement(oldId);
            // Entries whose element has already gone are skipped instead of deleted.
            if (oldElement == null) continue;
            oldElement.Pinned = false;
            _document.Delete(oldElement.Id);
        }

        // The ids are those returned by the imports. Moving the elements does not change their
        // ids, so the pairs stay valid after centering.
        return newIdPairs;
    }

    /// <summary>
    /// Collects the writable instance and type parameter values of an element.
    /// </summary>
    private List<(RevitStorageType type, string name, object value, bool isType)> GetElementParameters(Autodesk.Revit.DB.Element element)
    {
        // Instance values are added first, then type values. Each tuple carries isType so
        // SetElementParameters can write it back to the matching element.
        var parameterData = new List<(RevitStorageType, string, object, bool)>();

        // Instance parameters.
        ReadParameters(element, false, parameterData);

        // Type (and type shared) parameters.
        var typeId = element.GetTypeId();
        // Elements without a type, whose id is InvalidElementId, contribute only instance
        // parameters.
        if (typeId != null && typeId != Autodesk.Revit.DB.ElementId.InvalidElementId)
        {
            var typeElement = _document.GetElement(typeId);
            if (typeElement != null)
                ReadParameters(typeElement, true, parameterData);
        }

        return parameterData;
    }

    /// <summary>
    /// Used only for instance parameters, with a case-insensitive match, so a parameter named
    /// "type" is excluded as well as "Type".
    /// </summary>
    private static readonly HashSet<string> ExcludedInstanceParameterNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "Family", "Family and Type", "Type"
    };

    /// <summary>
    /// Reads readable, non-read-only parameters from the element into data tuples.
    /// </summary>
    private static void ReadParameters(Autodesk.Revit.DB.Element element, bool isType, List<(RevitStorageType, string, object, bool)> parameterData)
    {
        foreach (Autodesk.Revit.DB.Parameter param in element.Parameters)
        {
            // Parameters with no value, or read-only ones, are never captured, so the new element
            // keeps the import's value for them.
            if (!param.HasValue || param.IsReadOnly)
                continue;

            var paramName = param.Definition.Name;
            if (!isType && ExcludedInstanceParameterNames.Contains(paramName))
                continue;

            // Only these four storage types are captured; any other storage type is skipped. Each
            // value is boxed as int, double, string or ElementId, and the casts in
            // SetElementParameters depend on that pairing.
            switch (param.StorageType)
            {
                case Autodesk.Revit.DB.StorageType.Integer:
                    parameterData.Add((RevitStorageType.Integer, paramName, param.AsInteger(), isType));
                    break;
                case Autodesk.Revit.DB.StorageType.Double:
                    parameterData.Add((RevitStorageType.Double, paramName, param.AsDouble(), isType));
                    break;
                case Autodesk.Revit.DB.StorageType.String:
                    parameterData.Add((RevitStorageType.String, paramName, param.AsString(), isType));
                    break;
                case Autodesk.Revit.DB.StorageType.ElementId:
                    // The ElementId is kept as it is, so on write-back it points at the same
                    // element id in this document.
                    parameterData.Add((RevitStorageType.ElementId, paramName, param.AsElementId(), isType));
                    break;
            }
        }
    }

    /// <summary>
    /// Set parameter values on an element. Non read-only parameters take the
    /// old exchange's value; all other parameters keep the fresh import's values.
    /// </summary>
    private void SetElementParameters(Autodesk.Revit.DB.Element element, List<(RevitStorageType type, string name, object value, bool isType)> parameters)
    {
        // Resolve the element type so type-flagged values target the type element.
        Autodesk.Revit.DB.Element typeElement = null;
        // The type is resolved once per element and shared by every type-flagged entry.
        Autodesk.Revit.DB.ElementId typeId = element.GetTypeId();
        if (typeId != null && typeId != Autodesk.Revit.DB.ElementId.InvalidElementId)
            typeElement = _document.GetElement(typeId);

        foreach (var entry in parameters)
        {
            // Type-flagged entries are dropped when the new element has no type element.
            var target = entry.isType ? (Autodesk.Revit.DB.Element)typeElement : element;
            if (target == null) continue;

            // Matching is by name only, so a value is applied only if the new element or its type
            // has a writable parameter with that exact name.
            var param = target.LookupParameter(entry.name);
            if (param == null || param.IsReadOnly) continue;

            // A failing parameter is logged as a warning and the loop continues with the remaining
            // entries.
            try
            {
                switch (entry.type)
                {
                    // The cast mirrors the boxing in ReadParameters. An Integer entry holds a
                    // boxed int, so casting it to int succeeds.
                    case RevitStorageType.Integer: param.Set((int)entry.value); break;
                    case RevitStorageType.Double: param.Set((double)entry.value); break;
                    case RevitStorageType.String: param.Set((string)entry.value); break;
                    case RevitStorageType.ElementId: param.Set((Autodesk.Revit.DB.ElementId)entry.value); break;
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Warning($"Failed to set parameter '{entry.name}' on element {target.Id}: {ex.Message}", "SetElementParameters");
            }
        }
    }

    /// <summary>
    /// Mirrors Import but calls the native Update. It has the same argument checks inside the try
    /// and the same empty list on any failure.
    /// </summary>
    public IList<IRevitElementId> Update(string exchangeUrl, IRevitFDXImportOptions options)
    {
      try
      {
        if (string.IsNullOrEmpty(exchangeUrl))
          throw new ArgumentException("Exchange URL is required", nameof(exchangeUrl));
        if (options == null)
          throw new ArgumentException("Import options are required", nameof(options));

        var nativeOptions = options.GetNativeElement<Autodesk.Revit.DB.FDXImportOptions>();
        var nativeIds = _document.Update(exchangeUrl, nativeOptions);

        var ielementIds = new List<IRevitElementId>();
        if (nativeIds != null)
        {
          foreach (var nativeId in nativeIds)
            ielementIds.Add(new RevitElementId(nativeId));
        }

        return ielementIds;
      }
      catch (Exception)
      {
        return new List<IRevitElementId>();
      }
    }

    /// <summary>
    /// Wraps the native units object in a new RevitUnits on each call.
    /// </summary>
    public IRevitUnits GetUnits() => new RevitUnits(_document.GetUnits());

    public async System.Threading.Tasks.Task<IEnumerable<string>> UnloadExchangesAsync(List<ExchangeItem> exchanges)
      => await _document.UnloadExchangesAsync(exchanges);

    public async System.Threading.Tasks.Task<bool> SelectExchangeElements(List<string> exchangeIds) => await _document.SelectExchangeElements(exchangeIds);

    /// <summary>
    /// Gathers the elements of all listed exchanges, keeps those that pass
    /// FilterDisplayableElements, and unwraps their ids. It then delegates to the id-based overload
    /// below.
    /// </summary>
    public bool ToggleVisibilityExchangeElements(List<string> exchangeIds, bool hide)
    {
      try
      {
        var revitIds = GetExchangeElements(exchangeIds.ToArray()).ToList().FilterDisplayableElements().Select(n => n.Id.GetNativeElement<Autodesk.Revit.DB.ElementId>()).ToList();
        //Get the exchange elements
        if (revitIds.Count > 0)
        {
          // The native ids are wrapped back into interface ids because the overload accepts only
          // IRevitElementId; it unwraps them again.
          var listOfIElementIds = revitIds.Select(id => new RevitElementId(id) as IRevitElementId).ToList();

          //Do the hide/unhide
          ToggleVisibilityExchangeElements(listOfIElementIds, hide);
          return true;
        }
      }
      catch (Exception e)
      {
        PluginEntry.Logger?.Error(e);
      }

      // Reached when no displayable element was found or an exception was logged. When elements
      // were found, true is returned above without consulting the overload's result.
      return false;
    }

    /// <summary>
    /// For each exchange id, ExchangeElementMap supplies raw element ids, and ids with no element
    /// in the document are dropped. Duplicates across exchanges are kept. Every element is wrapped
    /// as a plain RevitElement, not through WrapElement.
    /// </summary>
    public IEnumerable<IRevitElement> GetExchangeElements(params string[] exchangeIds)
    {
      var ielements = new List<IRevitElement>();
      foreach (var exchangeId in exchangeIds)
      {
        var elementIds = ExchangeElementMap.GetExchangesElements(_document, exchangeId);
        foreach (var id in elementIds)
        {
          Autodesk.Revit.DB.ElementId elementId = new Autodesk.Revit.DB.ElementId(id);
          var revitElement = _document.GetElement(elementId);
          if (revitElement != null)
          {
            ielements.Add(new RevitElement(revitElement));
          }
        }
      }

      return ielements;
    }

    /// <summary>
    /// A null sequence, or one holding only null ids, returns false without opening a transaction.
    /// </summary>
    public bool ToggleVisibilityExchangeElements(IEnumerable<IRevitElementId> ielementIds, bool hide)
    {
      if (ielementIds == null)
        return false;

      var ids = ielementIds
          .Where(id => id != null)
          .Select(id => id.GetNativeElement<Autodesk.Revit.DB.ElementId>())
          .ToList();

      if (ids.Count == 0)
        return false;

      var result = false;
      try
      {
        // Document-changed handling on the update monitor is switched off before the transaction.
        // It is switched back on in finally, so it is restored on every path, exceptions included.
        PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);

        using (var txn = new Autodesk.Revit.DB.Transaction(_document,
                                                           hide ? "Hide exchange elements" : "Unhide exchange elements"))
        {
          // Hiding and unhiding change views, so they need this transaction. If anything throws
          // before Commit, disposing the uncommitted transaction rolls the changes back and the
          // method returns false.
          txn.Start();

          // ⚠️ Operate on VIEWS, not the document!
          var printableViews = new Autodesk.Revit.DB.FilteredElementCollector(_document)
                                 .OfClass(typeof(Autodesk.Revit.DB.View))
                                 .Cast<Autodesk.Revit.DB.View>()
                                 .Where(v => !v.IsTemplate && v.CanBePrinted)
                                 .ToList();

          // Each printable non-template view gets the same hide or unhide call for the whole id
          // list.
          foreach (var view in printableViews)
          {
            if (hide)
              view.HideElements(ids);
            else
              view.UnhideElements(ids);
          }

          txn.Commit();
          result = true;
        }
      }
      catch (Exception e)
      {
        PluginEntry.Logger?.Error(e);
        result = false;
      }
      finally
      {
        PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
      }

      return result;
    }

    /// <summary>
    /// Casts through object so any T compiles. T must be the native Document type or one of its
    /// bases, otherwise the cast throws InvalidCastException.
    /// </summary>
    public T GetNativeElement<T>() => (T)(object)_document;

    /// <summary>
    /// Wraps a native Revit element in the appropriate IRevitElement type.
    /// Returns IRevitView3D for 3D views, IRevitView for other views, 
    /// and IRevitElement for all other elements.
    /// </summary>
    internal static IRevitElement WrapElement(Autodesk.Revit.DB.Element element)
    {
      // View3D is tested before View because a View3D is also a View and would otherwise get the
      // plain view wrapper.
      if (element is Autodesk.Revit.DB.View3D view3D)
        return new RevitView3D(view3D);
      
      if (element is Autodesk.Revit.DB.View view)
        return new RevitView(view);
      
      return new RevitElement(element);
    }

    /// <summary>
    /// Returns the default "{3D}" view, or the first non-template 3D view if it is not found
    /// </summary>
    public IRevitView3D GetDefault3DView()
    {
      // GetView3Ds is lazy and sorted by name. Count, FirstOrDefault and First each rerun the
      // query, and the fallback is the alphabetically first non-template 3D view.
      var all3dViews = GetView3Ds();
      if (all3dViews.Count() == 0) return null;

      // Reuse the logic of returning any view if default is not found
      var default3dView = all3dViews.FirstOrDefault(n => n.Name == "{3D}");
      default3dView ??= all3dViews.First();
      return new RevitView3D(default3dView);
    }
    /// <summary>
    /// Templates are excluded and results are ordered by name; ThreeD views are wrapped as
    /// RevitView3D. The query is lazy, so it runs only when the caller enumerates it and runs again
    /// on each enumeration.
    /// </summary>
    public IEnumerable<IRevitView> GetAllViews()
    {
      return new Autodesk.Revit.DB.FilteredElementCollector(_document)
              .OfClass(typeof(Autodesk.Revit.DB.View))
              .Cast<Autodesk.Revit.DB.View>()
              .Where(view => !view.IsTemplate)
              .OrderBy(x => x.Name)
              .Select<Autodesk.Revit.DB.View, IRevitView>(view =>
                {
                  if (view.ViewType == Autodesk.Revit.DB.ViewType.ThreeD)
                    return new RevitView3D(view as Autodesk.Revit.DB.View3D);
                  else
                  {
                    return new RevitView(view);
                  }
                });
    }

    /// <summary>
    /// Calls ToList so the wrappers are built once. This differs from GetAllViews, which stays
    /// lazy.
    /// </summary>
    public IEnumerable<IRevitView3D> Get3DViews() => GetView3Ds().Select(v => new RevitView3D(v)).ToList();

    private IEnumerable<Autodesk.Revit.DB.View3D> GetView3Ds()
    {
      return new Autodesk.Revit.DB.FilteredElementCollector(_document)
              .OfClass(typeof(Autodesk.Revit.DB.View3D))
              .Cast<Autodesk.Revit.DB.View3D>()
              .Where(view => !view.IsTemplate)
              .OrderBy(x => x.Name);
    }

    /// <summary>
    /// Scans the name-sorted non-template 3D views. A template view or a non-3D id gives null.
    /// </summary>
    public IRevitView3D Get3DView(long elementId)
    {
      var element = GetView3Ds().FirstOrDefault(v => v.Id.Value == elementId);
      if (element != null)
      {
        return new RevitView3D(element);
      }

      return null;
    }

    public IXYZProxy GetBasePoint(RevitBuiltInCategory category)
    {
      // Converts the connector's category enum to the native BuiltInCategory through its numeric
      // value, so the two enums must share numbers.
      var filter = new Autodesk.Revit.DB.ElementCategoryFilter((Autodesk.Revit.DB.BuiltInCategory) (long) category);

      // Takes only the first non-type element of the category. The result is null when there is
      // none or when that element is not a BasePoint.
      var collector = new Autodesk.Revit.DB.FilteredElementCollector(_document)
                       .WherePasses(filter)
                       .WhereElementIsNotElementType()
                       .FirstOrDefault() as Autodesk.Revit.DB.BasePoint;

      if (collector != null)
      {
        return new XYZProxy(collector.Position);
      }

      return null;
    }
    
    /// <summary>
    /// Reads the project position at the internal origin and rotates its east-west and north-south
    /// offsets by the position angle. With EastWest 100, NorthSouth 50, Elevation 10 and angle 0, e
    /// = 100 and n = -50, so the vector is (-100, -50, -10). With angle π/2, e = 50 and n = 100,
    /// giving (-50, 100, -10).
    /// </summary>
    public (IXYZProxy moveVector, double rotationAngle)? GetGeoLocationTransform()
    {
        var projectLocation = _document.ActiveProjectLocation;
        // Without an active project location there is nothing to derive, so the method returns
        // null instead of a transform.
        if (projectLocation == null)
            return null;

        var projectPosition = projectLocation.GetProjectPosition(Autodesk.Revit.DB.XYZ.Zero);

        
        var angle = projectPosition.Angle;
        var cos = Math.Cos(angle);
        var sin = Math.Sin(angle);

        // Compute geo-coordinates relative to true north
        var e = projectPosition.EastWest * cos + projectPosition.NorthSouth * sin;
        var n = projectPosition.EastWest * sin - projectPosition.NorthSouth * cos;
        var h = projectPosition.Elevation;

        var moveVector = new XYZProxy(-e, n, -h);
        return (moveVector, angle);
    }



    /// <summary>
    /// Pure translation by point2 minus point1. Moving from (1, 2, 3) to (4, 2, 0) shifts every
    /// element by (3, 0, -3).
    /// </summary>
    public void TransformElements(List<IRevitElementId> ielementIds, IXYZProxy point1, IXYZProxy point2)
    {
      var vector = (point2.ToNativeXYZ<Autodesk.Revit.DB.XYZ>() - point1.ToNativeXYZ<Autodesk.Revit.DB.XYZ>());
      var elementIds = ielementIds.Select(id => id.GetNativeElement<Autodesk.Revit.DB.ElementId>()).ToList();
      Autodesk.Revit.DB.ElementTransformUtils.MoveElements(_document, elementIds, vector);
    }

    /// <summary>
    /// Moves from the origin to the given point, so the elements shift by the point's own
    /// coordinates.
    /// </summary>
    public void TransformElementsAtZero(List<IRevitElementId> ielementIds, IXYZProxy point)
      => TransformElements(ielementIds, new XYZProxy(0, 0, 0), point);


    /// <summary>
    /// Rotates about the bound line from axisStart to axisEnd. The angle is passed unchanged to
    /// ElementTransformUtils, which takes radians.
    /// </summary>
    public void RotateElements(List<IRevitElementId> ielementIds, IXYZProxy axisStart, IXYZProxy axisEnd, double angle)
    {
      var elementIds = ielementIds.Select(id => id.GetNativeElement<Autodesk.Revit.DB.ElementId>()).ToList();
      var start = axisStart.ToNativeXYZ<Autodesk.Revit.DB.XYZ>();
      var end = axisEnd.ToNativeXYZ<Autodesk.Revit.DB.XYZ>();
      var revitAxis = Autodesk.Revit.DB.Line.CreateBound(start, end);
      Autodesk.Revit.DB.ElementTransformUtils.RotateElements(_document, elementIds, revitAxis, angle);
    }

    public IXYZProxy PickPoint(string message) => new XYZProxy(_document.PickPoint(message));

    /// <summary>
    /// Returns null when the document has no group mapped to this exchange id.
    /// </summary>
    public IRevitGroup GetExchangeMappedGroup(string exchangeId)
    {
      var group = _document.GetExchangeMappedGroup(exchangeId);
      return group == null ? null : new RevitGroup(group);
    }
    public void MapExchangeGroup(string exchangeId, IRevitElementId groupId)
    {
      var nativeId = groupId.GetNativeElement<Autodesk.Revit.DB.ElementId>();
      _document.MapExchangeGroup(exchangeId, nativeId);
    }

    public void UnMapExchangeGroup(string exchangeId) => _document.UnMapExchangeGroup(exchangeId);

    /// <summary>
    /// Creates the group through the document's creation API and wraps the new group.
    /// </summary>
    public IRevitGroup CreateGroup(List<IRevitElementId> elementIds)
    {
      var nativeIds = elementIds.Select(id => id.GetNativeElement<Autodesk.Revit.DB.ElementId>()).ToList();
      var group = _document.Create.NewGroup(nativeIds);
      return new RevitGroup(group);
    }

    /// <summary>
    /// Collects from the group type's own document, not from this wrapper's document, and keeps
    /// only groups whose type id matches.
    /// </summary>
    public List<IRevitGroup> GetGroupsByType(IRevitGroupType groupType)
    {
      var nativeGroupType = groupType.GetNativeElement<Autodesk.Revit.DB.GroupType>();
      var groups = new Autodesk.Revit.DB.FilteredElementCollector(nativeGroupType.Document)
                       .OfClass(typeof(Autodesk.Revit.DB.Group))
                       .Cast<Autodesk.Revit.DB.Group>()
                       .Where(group => group.GroupType.Id == nativeGroupType.Id)
                       .Select(g => new RevitGroup(g))
                       .ToList<IRevitGroup>();
      return groups;
    }

    /// <summary>
    /// Compares names exactly and case-sensitively, so "Group 1" does not match "group 1".
    /// </summary>
    public bool GroupNameExists(string groupName) => new Autodesk.Revit.DB.FilteredElementCollector(_document)
                                                              .OfClass(typeof(Autodesk.Revit.DB.Group)).Any(g => g.Name == groupName);

    public IRevitElementId GetInvalidElementId() => new RevitElementId(Autodesk.Revit.DB.ElementId.InvalidElementId);
    public bool IsValidObject() => _document.IsValidObject;

    /// <summary>
    /// Checks run in order, and the first key both sides have decides. If both have paths, only the
    /// paths are compared, so a.rvt and b.rvt are unequal even with equal titles. If one side has
    /// no path, the titles decide, and the unique id is reached only when a title is missing.
    /// </summary>
    public bool Equals(IRevitDocument other)
    {
        if (other == null) return false;

        // Prefer the file path when both documents have one
        if (!string.IsNullOrEmpty(PathName) && !string.IsNullOrEmpty(other.PathName))
            return PathName == other.PathName;

        // Fallback: use the document title
        if (!string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(other.Title))
            return Title == other.Title;

        // Last fallback: use ProjectInformation Unique ID
        if (!String.IsNullOrEmpty(ProjectInformationUniqueId) && !String.IsNullOrEmpty(other.ProjectInformationUniqueId))
            return ProjectInformationUniqueId == other.ProjectInformationUniqueId;

        // If nothing matches, treat as different
        return false;
    }

    /// <summary>
    /// Objects that are not IRevitDocument become null and compare unequal.
    /// </summary>
    public override bool Equals(object obj) => Equals(obj as IRevitDocument);
    
    // Documents equal by path also share their title, so the title alone keeps the hash in step with Equals.
    public override int GetHashCode() => Title?.GetHashCode() ?? 0;
    /// <summary>
    /// Missing elements and elements without a category are skipped. Whether Distinct merges
    /// repeated categories depends on how RevitElementId defines equality.
    /// </summary>
    public List<IRevitElementId> GetElementsCategories(List<IRevitElementId> revitElementIds)
    {
      return revitElementIds
             .Select(id => id.GetNativeElement<Autodesk.Revit.DB.ElementId>())
             .Select(eleId => _document.GetElement(eleId))
             .Where(ele => ele != null)
             .Select(ele => ele.Category)
             .Where(cat => cat != null)
             .Select(cat => new RevitElementId(cat.Id))
             .Distinct()
             .Cast<IRevitElementId>()
             .ToList();
    }
    /// <summary>
    /// Returns the unit chosen for length in the document's display formatting, not Revit's
    /// internal unit.
    /// </summary>
    public IRevitForgeTypeId GetLengthUnit()
    {
        var units = _document.GetUnits();
        var lengthFormatOptions = units.GetFormatOptions(Autodesk.Revit.DB.SpecTypeId.Length);

        // Get the unit type ID associated with length
        var unitTypeId = lengthFormatOptions.GetUnitTypeId();

        return new RevitForgeTypeId(unitTypeId);
    }

    /// <summary>
    /// Returns true when at least one link instance has a RevitLinkType type and a loaded link
    /// document. A null wrapped document returns false.
    /// </summary>
    public bool IsLinkedDocumentLoaded()
    {
      if (_document == null)
        return false;

      return new Autodesk.Revit.DB.FilteredElementCollector(_document)
            .OfClass(typeof(Autodesk.Revit.DB.RevitLinkInstance))
            .Cast<Autodesk.Revit.DB.RevitLinkInstance>()
            .Where(instance => IsRevitLinkType(instance))
            .Any(instance => instance.GetLinkDocument() != null);
    }

    public IRevitView GetActiveGraphicalView()
    {
      // Builds a new UIDocument around this document on each call to read its active graphical
      // view.
      var uidoc = new Autodesk.Revit.UI.UIDocument(_document);
      var ActiveGraphicalView = uidoc.ActiveGraphicalView;
      return new RevitView(ActiveGraphicalView);
        
    }

    public void ExportImage(IImageExportOptions imageExportOptions) => _document.ExportImage(imageExportOptions.GetNativeElement<Autodesk.Revit.DB.ImageExportOptions>()) ; 

    public IRevitView GetView(long elementId) => GetAllViews().FirstOrDefault(v => v.Id.Value == elementId);

    /// <summary>
    /// Returns the display label of the document's length unit. On any failure it logs the error
    /// and returns "Unknown".
    /// </summary>
    public string GetCurrentLengthUnit()
    {
      try
      {
        var units = _document.GetUnits();
        var formatOpts = units.GetFormatOptions(Autodesk.Revit.DB.SpecTypeId.Length);
        return Autodesk.Revit.DB.LabelUtils.GetLabelForUnit(formatOpts.GetUnitTypeId());
      }
      catch (Exception ex)
      {
        PluginEntry.Logger?.Error(ex);
      }
      return "Unknown";
    }

    /// <summary>
    /// With millimeters as the display unit, 1000 converts to about 3.28084 internal feet.
    /// </summary>
    public double ConvertToLengthUnit(double value)
    {

      // Convert user input (in current display units) to internal Revit units (always feet)
      var unitTypeId = GetLengthUnit().GetNativeElement<Autodesk.Revit.DB.ForgeTypeId>();
      return Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(value, unitTypeId);
    }

    public void SaveAs(string filePath)
    {
        // Overwrites any file already at the target path.
        var saveAsOptions = new Autodesk.Revit.DB.SaveAsOptions
        {
            OverwriteExistingFile = true
        };

        _document.SaveAs(filePath, saveAsOptions);
    }

    public void Close(bool save) => _document.Close(save);

    /// <summary>
    /// Both load paths return null when loading fails or the family has no symbols. Otherwise the
    /// first symbol id is returned.
    /// </summary>
    public IRevitElementId LoadFamily(string familyFilePath, bool overwriteExisting = false)
    {
        Autodesk.Revit.DB.Family family;
        bool success;
        if (overwriteExisting)
        {
            success = _document.LoadFamily(
                familyFilePath,
                new FamilyOverwriteLoadOptions(),
                out family);
        }
        else
        {
            success = _document.LoadFamily(familyFilePath, out family);
        }

        if (!success)
            return null;

        var symbolIds = family.GetFamilySymbolIds();
        if (symbolIds == null || symbolIds.Count == 0)
            return null;

        // GetFamilySymbolIds returns a set, so "first" is whatever order that set enumerates in.
        var firstSymbolId = symbolIds.First();
        // A symbol must be active before instances of it can be placed, so an inactive first
        // symbol is activated and the document regenerated.
        if (_document.GetElement(firstSymbolId) is Autodesk.Revit.DB.FamilySymbol symbol && !symbol.IsActive)
        {
            symbol.Activate();
            _document.Regenerate();
        }

        return new RevitElementId(firstSymbolId);
    }
    /// <summary>
    /// Returns null when the id is not a FamilySymbol or creation returns null. Otherwise it places
    /// one non-structural instance at the point.
    /// </summary>
    public IRevitElementId PlaceFamilyInstance(IRevitElementId familySymbolId, IXYZProxy location)
    {
        var symbolId = familySymbolId.GetNativeElement<Autodesk.Revit.DB.ElementId>();
        var symbol = _document.GetElement(symbolId) as Autodesk.Revit.DB.FamilySymbol;
        if (symbol == null)
            return null;

        var revitXyz = location.ToNativeXYZ<Autodesk.Revit.DB.XYZ>();
        var instance = _document.Create.NewFamilyInstance(
            revitXyz,
            symbol,
            Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

        if (instance == null)
            return null;

        return new RevitElementId(instance.Id);
    }

    /// <summary>
    /// Calculates the center point of the bounding box of the specified elements.
    /// </summary>
    /// <param name="elementIds">The element IDs to calculate the center of.</param>
    /// <returns>The center point as an IXYZProxy, or null if no valid elements or bounding boxes found.</returns>
    public IXYZProxy GetElementsBoundingBoxCenter(List<IRevitElementId> elementIds)
    {
      // Minimums start at MaxValue and maximums at MinValue, so the first valid box overwrites all
      // six. Boxes (0,0,0)-(2,2,2) and (4,-2,1)-(6,0,3) combine to (0,-2,0)-(6,2,3), centered at
      // (3, 0, 1.5).
      double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
      double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
      bool hasValidBoundingBox = false;

      foreach (var iElementId in elementIds)
      {
        var nativeId = iElementId.GetNativeElement<Autodesk.Revit.DB.ElementId>();
        var element = _document.GetElement(nativeId);
        
        if (element == null)
          continue;

        // Passing null asks for the element's model bounding box, not one tied to a view.
        var boundingBox = element.get_BoundingBox(null);
        
        if (boundingBox == null)
          continue;

        hasValidBoundingBox = true;

        // Expand combined bounding box
        if (boundingBox.Min.X < minX) minX = boundingBox.Min.X;
        if (boundingBox.Min.Y < minY) minY = boundingBox.Min.Y;
        if (boundingBox.Min.Z < minZ) minZ = boundingBox.Min.Z;

        if (boundingBox.Max.X > maxX) maxX = boundingBox.Max.X;
        if (boundingBox.Max.Y > maxY) maxY = boundingBox.Max.Y;
        if (boundingBox.Max.Z > maxZ) maxZ = boundingBox.Max.Z;
      }

      // With no elements found, or none having a bounding box, the sentinels are still untouched,
      // so the method returns null instead of a meaningless center.
      if (!hasValidBoundingBox)
        return null;

      // Calculate center point
      var centerX = (minX + maxX) / 2.0;
      var centerY = (minY + maxY) / 2.0;
      var centerZ = (minZ + maxZ) / 2.0;

      return new XYZProxy(new Autodesk.Revit.DB.XYZ(centerX, centerY, centerZ));
    }

    /// <summary>
    /// Checks whether the type of a link instance is a RevitLinkType.
    /// </summary>
    private bool IsRevitLinkType(Autodesk.Revit.DB.RevitLinkInstance instance) => _document.GetElement(instance.GetTypeId()) is Autodesk.Revit.DB.RevitLinkType;
  }
}
