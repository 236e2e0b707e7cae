using Autodesk.DataExchange.Core;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Revit.Async;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.RevitAPI.Models;

namespace RevitConnector.Helpers
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Provides extension methods for Revit elements.
    /// </summary>
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Finds all views in a document that can display elements.
        /// </summary>
        private static IEnumerable<View> FindAllViewsThatCanDisplayElements(this Document doc)
        {
            // Only view templates are filtered out afterwards; the LINQ tail is deferred, so the
            // collector runs each time the returned sequence is enumerated.
            ElementMulticlassFilter viewFilter = new ElementMulticlassFilter(
                new List<Type> { typeof(View) });
            return new FilteredElementCollector(doc)
                .WherePasses(viewFilter)
                .Cast<View>()
                .Where(v => !v.IsTemplate);
        }

        /// <summary>
        /// Finds all views where all provided elements are visible.
        /// </summary>
        public static IEnumerable<Tuple<Element, View>> FindAllViewsWhereAllElementsVisible(
            this IEnumerable<Element> allElements, List<View> exchangesViews)
        {
            // Collects (element, view) pairs. Every View found in allElements is paired with
            // itself. Each non-view element gets one pair per exchange view, holding that view
            // when the element is shown there and null when it is not. Example: one input view,
            // two walls and three exchange views give 1 + 2 × 3 = 7 pairs.
            var viewElementMap = new List<Tuple<Element, View>>();

            // A null allElements falls through to the empty list.
            if (allElements != null)
            {
                // Only the first item is inspected: an empty sequence, or one whose first item is
                // null, returns the empty list. This item's Document is used for every query
                // below.
                var firstElement = allElements.FirstOrDefault();
                if (firstElement == null)
                    return viewElementMap;
                // Add views to the initial dictionary
                var allViews = allElements.Where(n => n is View)
                                          .ToList()
                                          .Cast<View>();
                // Views in the input are mapped to themselves without any visibility check.
                foreach (var view in allViews.ToList())
                {
                    viewElementMap.Add(new Tuple<Element, View>(view, view));
                }

                // Handle all non-view elements
                List<Element> allNonViewElements = allElements
                    .Where(n => !(n is View))
                    .ToList();

                // Every collector below runs against this single document, so an element belonging
                // to another document is never matched in its views.
                var doc = firstElement.Document;
                var allNonViewElementsList = new List<Element>(allNonViewElements);
                // exchangesViews must be non-null whenever allElements has a first item; otherwise
                // ToList throws here, and nothing in this method catches it.
                var viewsList = exchangesViews.ToList();

                // Handle spatial elements (Rooms, Spaces, Areas)
                var spatialElements = allNonViewElements
                    .Where(e => e is SpatialElement)
                    .Cast<SpatialElement>()
                    .ToList();

                // Rooms, spaces and areas are widened to the elements their bounding boxes
                // intersect, and those elements are then checked for visibility like the original
                // ones.
                if (spatialElements != null && spatialElements.Any())
                {
                    var elementsLinkedToSpatial = GetElementsLinkedToSpatialElement(
                        spatialElements, viewsList, doc);

                    foreach (var element in elementsLinkedToSpatial)
                    {
                        // The Id comparison keeps each element only once, so elements already in
                        // the input, or found through several spatial elements, are not checked
                        // twice. This linear scan runs for every candidate.
                        if (!allNonViewElementsList.Any(ele => ele.Id == element.Item2.Id))
                        {
                            allNonViewElementsList.Add(element.Item2);
                        }
                    }
                }

                // Get element ids for remaining elements
                var elementIds = allNonViewElementsList
                    .Where(e => e != null)
                    .Select(e => e.Id);

                // Each exchange view gets a collector scoped to that view, which yields only the
                // elements visible in it, with element types excluded.
                foreach (var view in viewsList)
                {
                    // Get all elements in the current view
                    var collector = new FilteredElementCollector(doc, view.Id)
                        .WhereElementIsNotElementType();

                    // ToElementIds materialises the view's ids once per view, while elementIds
                    // above is deferred and is re-evaluated on every pass of this loop.
                    var viewElementIds = collector.ToElementIds();

                    // Find intersection between target elements and view elements
                    List<long> result = elementIds
                        .Select(x => x.Value)
                        .Intersect(viewElementIds.Select(y => y.Value))
                        .ToList();

                    // Every tracked element is recorded for every view, so the caller can tell
                    // both where an element is shown and, through the null view, where it is
                    // missing.
                    foreach (var element in allNonViewElementsList)
                    {
                        if (result.Contains(element.Id.Value))
                        {
                            viewElementMap.Add(new Tuple<Element, View>(element, view));
                        }
                        else
                        {
                            // A null view marks the element as not visible in the current view; an
                            // element hidden in all exchange views ends up with only null pairs.
                            viewElementMap.Add(new Tuple<Element, View>(element, null));
                        }
                    }
                }
            }

            return viewElementMap;
        }

        /// <summary>
        /// Gets elements that are linked to spatial elements (Rooms, Spaces, Areas).
        /// </summary>
        private static IEnumerable<Tuple<Element, Element>> GetElementsLinkedToSpatialElement(
            IEnumerable<Element> spatialElements, IEnumerable<View> relevantViews, Document doc)
        {
            // Pairs each spatial element with every element whose bounding box intersects the
            // spatial element's bounding box, as measured in the first relevant view that gives
            // one.
            var elementInsideEnvelope = new List<Tuple<Element, Element>>();

            foreach (var element in spatialElements)
            {
                foreach (var eachView in relevantViews)
                {
                    // get_BoundingBox returns null when the element has no box in that view, so
                    // views are tried in order until one yields a box.
                    var boundingBox = element.get_BoundingBox(eachView);
                    if (boundingBox != null)
                    {
                        // The box becomes an Outline so BoundingBoxIntersectsFilter can test every
                        // non-type element in the whole document, not only those in that view.
                        var outline = new Outline(boundingBox.Min, boundingBox.Max);
                        var boundingBoxFilter = new BoundingBoxIntersectsFilter(outline);

                        // Get all elements that intersect with the bounding box
                        var intersectingElements = new FilteredElementCollector(doc)
                            .WhereElementIsNotElementType()
                            .WherePasses(boundingBoxFilter)
                            .ToElements()
                            .Where(x => x.Category != null && x.Category.IsVisibleInUI && !x.Category.IsTagCategory);

                        // Only elements with a category that is visible in the UI and is not a tag
                        // category reach this loop. The spatial element itself may be among them,
                        // and the caller's id check drops such repeats.
                        foreach (var item1 in intersectingElements)
                        {
                            elementInsideEnvelope.Add(new Tuple<Element, Element>(element, item1));
                        }
                        // The break stops after the first view that produced a box, so later views
                        // never change the search area. A spatial element with no box in any view
                        // contributes nothing.
                        break;
                    }
                }
            }

            return elementInsideEnvelope;
        }

        /// <summary>
        /// Returns ids of family instances visible in the given view whose SuperComponent is one of
        /// the given elements, that is, components nested under them. Each wrapped argument is
        /// unwrapped to its native Revit object first.
        /// </summary>
        internal static IEnumerable<IRevitElementId> GetElementsLinkedToSuperComponent(
            this IEnumerable<IRevitElementId> isuperComponentElements, IRevitDocument idocument, IRevitElementId iviewId)
        {
            Document revitDoc = idocument.GetNativeElement<Document>();
            ElementId viewId = iviewId.GetNativeElement<ElementId>();

            // Materialised to a list because it is searched once per collected element.
            var superComponentElements = isuperComponentElements.Select(n => n.GetNativeElement<ElementId>()).ToList();
            // Starts empty, so a failure inside the collector still returns an empty sequence
            // instead of null.
            IEnumerable<ElementId> elementIds = new List<ElementId>();
            try
            {
                elementIds = new FilteredElementCollector(revitDoc, viewId)
                    .WhereElementIsNotElementType().Cast<Element>()
                    .Where(ele =>
                    {
                        if (ele != null)
                        {
                            var elementInstance = ele as FamilyInstance;
                            if (elementInstance != null && elementInstance.SuperComponent != null)
                            {
                                // Matches by ElementId equality against the parent's id. Only
                                // instances with a non-null SuperComponent can match, so top-level
                                // instances and non-family elements are dropped.
                                return superComponentElements.Any(selElem => selElem.Equals(elementInstance.SuperComponent.Id));
                            }
                        }
                        return false;
                    })
                    .ToList().Select(id => id.Id);
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            // The ToList above forces the filter to run inside the try; wrapping into
            // RevitElementId is deferred until the caller enumerates.
            return elementIds.Select(n => new RevitElementId(n));
        }

        public static View GetActiveGraphicalView(this Document doc)
        {
            try
            {
                // A UIDocument wrapper is built around the database document; any failure is
                // logged and yields null.
                var uiDoc = new UIDocument(doc);
                return uiDoc.ActiveGraphicalView;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error($"Error getting active graphical view: {ex.Message}", nameof(GetActiveGraphicalView));
            }
            return null;
        }

        public static bool DocumentSaveAs(this Document document)
        {
            // Shows Revit's Save As dialog for this document with the overwrite warning enabled.
            // The result only tests PathName afterwards, so whenever SaveAs returns normally, a
            // document that already had a file path reports true.
            UIDocument uidoc = new UIDocument(document);
            UISaveAsOptions options = new UISaveAsOptions();
            options.ShowOverwriteWarning = true;
            uidoc.SaveAs(options);
            return !string.IsNullOrWhiteSpace(document.PathName);
        }

        public static bool IsDocumentSaved(this Document document)
        {
            // A document that has never been saved has an empty PathName. A non-empty path says
            // nothing about unsaved edits.
            return !string.IsNullOrWhiteSpace(document.PathName);
        }

        internal static async Task<bool> SelectExchangeElements(this Document document, IEnumerable<string> exchangeIds)
        {
            List<ElementId> elementids;
            try
            {
                // Resolves the elements GetExchangeElements returns for the given exchange ids,
                // keeps those FilterDisplayableElements accepts, then selects and shows them in
                // the UI.
                var revitDocument = new RevitDocument(document);
                var exchangeElements = revitDocument.GetExchangeElements(exchangeIds.ToArray()).ToList();
                elementids = exchangeElements.FilterDisplayableElements().Select(n => n.Id.GetNativeElement<ElementId>()).ToList();

                // With nothing displayable, the method returns false without touching the UI.
                if (elementids.Count > 0)
                {
                    // RevitTask.RunAsync runs the delegate where Revit API calls are allowed.
                    // Because of ConfigureAwait(false), the code after the await does not resume
                    // on the captured context.
                    await RevitTask.RunAsync(() =>
                    {
                        try
                        {
                            // Document-changed handling in the update monitor is switched off for
                            // the duration and restored in finally, even when selection or the
                            // transaction fails.
                            PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);

                            // SetElementIds and ShowElements run inside a named transaction that
                            // is committed straight after.
                            using (Transaction trans = new Transaction(document, "Highlight exchange elements"))
                            {
                                trans.Start();
                                var uidoc = new UIDocument(document);
                                uidoc.Selection.SetElementIds(elementids);

                                uidoc.ShowElements(elementids);

                                trans.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            PluginEntry.Logger?.Error(ex);
                        }
                        finally
                        {
                            PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
                        }
                    }).ConfigureAwait(false);

                    // True only reports that the delegate ran; an error inside it is logged there
                    // and still leads here.
                    return true;
                }
            }
            catch (Exception e)
            {
                PluginEntry.Logger?.Error(e);
            }

            // Reached when no elements qualify or when collecting them threw.
            return false;
        }

        internal static List<IRevitElement> FilterDisplayableElements(this List<IRevitElement> ielements)
        {
            // Unwraps each element and keeps those that have a category, are not named exactly
            // ExtentElem, and are not in the OST_VolumeOfInterest or OST_Cameras categories;
            // survivors are wrapped in new RevitElement objects. The Category null test comes
            // first, so elements without one never reach the BuiltInCategory casts.
            return ielements.Select(n => n.GetNativeElement<Element>())
                .Where(n => n.Category != null && !string.Equals(n.Name, "ExtentElem") &&
                ((BuiltInCategory)n.Category.BuiltInCategory != BuiltInCategory.OST_VolumeOfInterest) && ((BuiltInCategory)n.Category.BuiltInCategory != BuiltInCategory.OST_Cameras))
                .ToList().Select(n => new RevitElement(n)).Cast<IRevitElement>().ToList();
        }

        internal static Element GetElement(this Document document, long elementId)
        {
            // Wraps the raw id value in an ElementId; Document.GetElement gives null when no
            // element has that id.
            ElementId ele = new ElementId(elementId);
            return document.GetElement(ele);
        }

        internal static Element GetElement(this Document document, int elementId)
        {
            // Same lookup for an int id.
            ElementId ele = new ElementId(elementId);
            return document.GetElement(ele);
        }

        internal static bool SetExchangeId(this Element element, string exchangeId)
        {
            // Delegates to the list overload with a one-item list.
            return SetExchangeId(element, new List<string> { exchangeId });
        }

        /// <summary>
        /// Adds exchange ids to the JSON string list stored in the element's ExchangeElements
        /// field, keeping existing ids and dropping duplicates. Example: stored [A, B] plus [B, C]
        /// gives [A, B, C]. The whole entity is rewritten, so the element must be modifiable inside
        /// an open transaction. A null element or any exception gives false, and exceptions are
        /// logged.
        /// </summary>
        internal static bool SetExchangeId(this Element element, List<string> exchangeIds)
        {
            var result = false;
            try
            {
                if (element == null)
                    return false;

                List<string> allIds = new List<string>();

                var exchangeElements = element.GetEntity(ExchangeElementsSchema.GetSchema());
                // The schema GUID check reads the field only from an entity of this schema; empty
                // text leaves the list empty.
                if (exchangeElements != null && exchangeElements.Schema?.GUID == ExchangeElementsSchema.GetSchema().GUID)
                {
                    string exchangeIdsInformation = exchangeElements.Get<string>("ExchangeElements");
                    if (!string.IsNullOrEmpty(exchangeIdsInformation))
                    {
                        allIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(exchangeIdsInformation);
                    }
                }

                // JSON text null deserialises to a null list, which this replaces with an empty
                // one.
                if (allIds == null)
                {
                    allIds = new List<string>();
                }

                foreach (var exchangeId in exchangeIds)
                {
                    if (!allIds.Contains(exchangeId))
                    {
                        allIds.Add(exchangeId);
                    }
                }

                // Distinct also collapses duplicates that were already stored before this call.
                allIds = allIds.Distinct().ToList();

                // A fresh Entity replaces any existing one for this schema, so the field always
                // ends up holding the full merged list.
                Entity entity = new Entity(ExchangeElementsSchema.GetSchema());
                entity.Set<string>("ExchangeElements", Newtonsoft.Json.JsonConvert.SerializeObject(allIds));
                element.SetEntity(entity);
                result = true;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return result;
        }

        internal static bool RemoveExchangeId(this Element element, string exchangeId)
        {
            // Removes one exchange id from the element's stored list and writes the list back. The
            // entity is written even when the id was absent, which creates an empty-list entity on
            // elements that had none. A null element is not checked first; it throws inside the
            // try, is logged and returns false.
            var result = false;
            try
            {
                List<string> allIds = new List<string>();

                var exchangeElements = element.GetEntity(ExchangeElementsSchema.GetSchema());
                if (exchangeElements != null && exchangeElements.Schema?.GUID == ExchangeElementsSchema.GetSchema().GUID)
                {
                    string exchangeIdsInformation = exchangeElements.Get<string>("ExchangeElements");
                    if (!string.IsNullOrEmpty(exchangeIdsInformation))
                    {
                        allIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(exchangeIdsInformation);
                    }
                }

                if (allIds == null)
                {
                    allIds = new List<string>();
                }

                // List.Remove drops only the first occurrence; a list written by SetExchangeId
                // holds each id once.
                if (allIds.Contains(exchangeId))
                {
                    allIds.Remove(exchangeId);
                }

                Entity entity = new Entity(ExchangeElementsSchema.GetSchema());
                entity.Set<string>("ExchangeElements", Newtonsoft.Json.JsonConvert.SerializeObject(allIds));
                element.SetEntity(entity);
                result = true;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return result;
        }

        internal static bool IsAssociatedWithExchange(this Element element, string exchangeId)
        {
            try
            {
                // DataStorage elements are skipped outright and give false. Otherwise the
                // element's ExchangeElements list is deserialised and searched with the default,
                // case-sensitive string Contains. A missing entity, an empty field or any
                // exception also gives false.
                if (element != null && !(element is DataStorage))
                {
                    var schema = ExchangeElementsSchema.GetSchema();
                    if (schema != null)
                    {
                        var entity = element.GetEntity(schema);
                        if (entity != null && entity.SchemaGUID == schema.GUID)
                        {
                            var exchangeInformation = entity.Get<string>("ExchangeElements");
                            if (!string.IsNullOrEmpty(exchangeInformation))
                            {
                                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(exchangeInformation)
                                    .Contains(exchangeId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return false;
        }

        public static async Task<IEnumerable<string>> UnloadExchangesAsync(this Document doc, List<ExchangeItem> exchanges)
        {
            // Collects the ids of every exchange processed. Exchanges with IsExchangeFromRead
            // false are not touched in the model, but are still reported and dropped from
            // Globals.Exchanges.
            var deletedExchanges = new List<string>();
            await Revit.Async.RevitTask.RunAsync(() =>
            {
                // The TransactionGroup wraps one Transaction per exchange, so a failure on any
                // exchange also rolls back the model changes of all earlier ones.
                using (TransactionGroup trans = new TransactionGroup(doc, "Unloading exchanges"))
                {
                    try
                    {
                        PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                        trans.Start();
                        foreach (var exchange in exchanges)
                        {
                            if (exchange.IsExchangeFromRead)
                            {
                                using (Transaction innerTrans = new Transaction(doc, "Unloading exchange " + exchange.Name))
                                {
                                    innerTrans.Start();
                                    // Order inside the transaction: the mapped group is ungrouped
                                    // and deleted, then the exchange's family, then the elements
                                    // recorded for the exchange. Each of these helpers logs its
                                    // own errors instead of throwing.
                                    UnmapAndDeleteGroup(doc, exchange.ExchangeID);
                                    DeleteExchangeFamily(doc, exchange.ExchangeID);

                                    if (ExchangeElementMap.GetExchangesElements(doc, exchange.ExchangeID) != null)
                                    {
                                        DeleteExchangeElements(doc, exchange.ExchangeID);
                                    }

                                    // A commit that does not end as Committed is turned into an
                                    // OperationCanceledException. The catch below answers it by
                                    // rolling back the whole group and rethrowing.
                                    if (innerTrans.Commit() != TransactionStatus.Committed)
                                    {
                                        throw new Autodesk.Revit.Exceptions.OperationCanceledException("The operation was canceled.");
                                    }
                                }
                            }

                            deletedExchanges.Add(exchange.ExchangeID);
                            // The in-memory Globals.Exchanges list is updated inside the loop,
                            // independently of the Revit transactions.
                            var findItem = Globals.Exchanges.FirstOrDefault(n => n.ExchangeID == exchange.ExchangeID);
                            if (findItem != null)
                            {
                                Globals.Exchanges.Remove(findItem);
                            }
                        }
                        trans.Commit();
                        // SaveInDocStorage runs only after the group has committed.
                        ExchangeManager.SaveInDocStorage(doc, true);
                    }
                    catch (Exception ex)
                    {
                        trans.RollBack();
                        PluginEntry.Logger?.Error(ex);
                        throw;
                    }
                    finally
                    {
                        // The monitor's document-changed handling is restored whether the unload
                        // succeeded or threw.
                        PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
                    }
                }
            }).ConfigureAwait(false);

            return deletedExchanges;
        }

        private static bool DeleteExchangeElements(Document doc, string exchangeId)
        {
            var result = false;
            try
            {
                // The stored values are turned into ElementIds and deleted through DeleteElements.
                // False means no mapping was found or a deletion failed.
                var exchangeElements = ExchangeElementMap.GetExchangesElements(doc, exchangeId);
                if (exchangeElements != null)
                {
                    var elementIds = exchangeElements.Select(n => new ElementId(n)).ToList();
                    result = DeleteElements(doc, elementIds);
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return result;
        }

        private static void DeleteExchangeFamily(Document doc, string exchangeId)
        {
            try
            {
                // Looks up the family name recorded for this exchange; with no entry, nothing is
                // deleted and the map is left as it is.
                var dataStorage = GetOrCreateDataStorage(doc, ExchangeFamilyNameMapSchema.GetSchema());
                var map = GetExchangeFamilyNameMapCollection(dataStorage);

                if (!map.TryGetValue(exchangeId, out var familyName))
                {
                    return;
                }

                // Only the first family whose Name equals the stored name exactly is deleted.
                foreach (Family family in new FilteredElementCollector(doc).OfClass(typeof(Family)))
                {
                    if (family.Name == familyName)
                    {
                        doc.Delete(family.Id);
                        PluginEntry.Logger?.Debug($"Deleted family '{familyName}' for exchange '{exchangeId}'.", nameof(DeleteExchangeFamily));
                        break;
                    }
                }

                // The entry is removed and the map rewritten even when no family with that name
                // exists any more.
                map.Remove(exchangeId);
                SetExchangeFamilyNameMapCollection(dataStorage, map);
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        private static bool DeleteElements(Document doc, List<ElementId> elementsToDelete)
        {
            bool result = true;
            try
            {
                // Deleting an element can remove dependent elements with it, so each id is
                // re-resolved and skipped when it no longer yields a valid element. The first
                // exception stops the loop, leaving the remaining ids undeleted, and returns
                // false.
                foreach (var id in elementsToDelete)
                {
                    var revitElement = doc.GetElement(id);
                    if (revitElement != null && revitElement.IsValidObject)
                    {
                        doc.Delete(id);
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                PluginEntry.Logger?.Error(ex);
            }
            return result;
        }

        public static bool IsDocumentSame(this Document doc1, Document doc2)
        {
            // Compares ProjectInformation.UniqueId, PathName and Title with null propagation, so
            // two null documents compare equal. Example: the same project opened from two
            // different paths differs in PathName and gives false.
            return (
                (doc1?.ProjectInformation?.UniqueId == doc2?.ProjectInformation?.UniqueId) &&
                (doc1?.PathName == doc2?.PathName) &&
                (doc1?.Title == doc2?.Title)
            );
        }

        public static XYZ PickPoint(this Document document, string message)
        {
            PluginEntry.Logger?.Debug("PickPoint started.", nameof(PickPoint));
            try
            {
                // Prompts the user to pick a point with the given message. Cancelling arrives as
                // OperationCanceledException and, like any other error, yields null.
                UIDocument uiDocument = new UIDocument(document);

                return uiDocument.Selection.PickPoint(message);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException ex)
            {
                PluginEntry.Logger?.Debug("Pick point operation is cancelled by user.", nameof(PickPoint));
                PluginEntry.Logger?.Error(ex);
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            // The completion message is only logged on the failure paths; a successful pick
            // returns before reaching it.
            PluginEntry.Logger?.Debug("PickPoint completed.", nameof(PickPoint));
            return null;
        }

        internal static Group GetExchangeMappedGroup(this Document document, string exchangeId)
        {
            // Reads the exchange-to-group map through GetOrCreateDataStorage. Even this lookup
            // therefore creates a DataStorage element when none carries the schema, which requires
            // an open transaction.
            var dataStorage = GetOrCreateDataStorage(document, MapExchangeGroupSchema.GetSchema());
            var exchangeCollection = GetExchangeGroupCollection(dataStorage);

            // Returns null when the exchange has no entry, the stored text does not parse as an
            // ElementId, or the element is gone or is not a Group. The text is what
            // MapExchangeGroup wrote with ElementId.ToString.
            if (exchangeCollection.TryGetValue(exchangeId, out string groupId) && ElementId.TryParse(groupId, out ElementId elementId))
            {
                return document.GetElement(elementId) as Group;
            }

            return null;
        }

        internal static bool MapExchangeGroup(this Document document, string exchangeId, ElementId groupId)
        {
            try
            {
                var dataStorage = GetOrCreateDataStorage(document, MapExchangeGroupSchema.GetSchema());
                var exchangeCollection = GetExchangeGroupCollection(dataStorage);
                // overwrite the value with new value if exchangeId already exists
                exchangeCollection[exchangeId] = groupId.ToString();

                // The whole dictionary is serialised and written back: a new exchange adds an
                // entry, and an existing one is overwritten.
                SetExchangeGroupCollection(dataStorage, exchangeCollection);
                return true;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
                return false;
            }
        }

        internal static bool UnMapExchangeGroup(this Document document, string exchangeId)
        {
            try
            {
                var dataStorage = GetOrCreateDataStorage(document, MapExchangeGroupSchema.GetSchema());
                var exchangeCollection = GetExchangeGroupCollection(dataStorage);
                // Returns true even when there was nothing to remove; only an exception gives
                // false.
                if (exchangeCollection.ContainsKey(exchangeId))
                {
                    exchangeCollection.Remove(exchangeId);
                    SetExchangeGroupCollection(dataStorage, exchangeCollection);
                }
                return true;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
                return false;
            }
        }

        public static DataStorage GetOrCreateDataStorage(Document document, Schema schema)
        {
            // Scans every DataStorage element and returns the first one holding a valid entity for
            // this schema. When none does, a new empty DataStorage is created; later calls find it
            // only after an entity of this schema has been set on it.
            var allDataStorage = new FilteredElementCollector(document).OfClass(typeof(DataStorage)).ToList();

            DataStorage dataStorage = null;
            foreach (var eachDataStorage in allDataStorage)
            {
                var entity = eachDataStorage.GetEntity(schema);
                // GetEntity returns an invalid Entity rather than null when the storage has
                // nothing for the schema, hence the IsValid test.
                if (entity.IsValid())
                {
                    dataStorage = eachDataStorage as DataStorage;
                    break;
                }
            }

            return dataStorage ?? DataStorage.Create(document);
        }

        private static Dictionary<string, string> GetExchangeGroupCollection(DataStorage dataStorage)
        {
            // Reads the ExchangeGroup field as JSON mapping each exchange id to group id text. A
            // missing entity, a wrong schema or empty text gives an empty dictionary, and so does
            // JSON null, through the final null-coalescing check.
            var collectionExchanges = new Dictionary<string, string>();

            var exchangeGroup = dataStorage.GetEntity(MapExchangeGroupSchema.GetSchema());
            if (exchangeGroup != null && exchangeGroup.Schema?.GUID == MapExchangeGroupSchema.GetSchema().GUID)
            {
                string groupInformation = exchangeGroup.Get<string>("ExchangeGroup");
                if (!string.IsNullOrEmpty(groupInformation))
                {
                    collectionExchanges = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(groupInformation);
                }
            }

            return collectionExchanges ?? new Dictionary<string, string>();
        }

        private static void SetExchangeGroupCollection(DataStorage dataStorage, Dictionary<string, string> collectionExchanges)
        {
            // A new Entity replaces whatever the storage held for this schema, so callers must
            // pass the complete dictionary they read, not only their changes.
            Entity entity = new Entity(MapExchangeGroupSchema.GetSchema());
            entity.Set<string>("ExchangeGroup", Newtonsoft.Json.JsonConvert.SerializeObject(collectionExchanges));

            dataStorage.SetEntity(entity);
        }

        private static void UnmapAndDeleteGroup(Document doc, string exchangeId)
        {
            try
            {
                // Members are ungrouped before the group is deleted, and the mapping entry is then
                // dropped even when no mapped group was found. An exception at any step is logged
                // and the remaining steps are skipped, so the map entry can survive a failed
                // delete.
                var group = GetExchangeMappedGroup(doc, exchangeId);
                if (group != null)
                {
                    group.UngroupMembers();
                    doc.Delete(group.Id);
                }
                UnMapExchangeGroup(doc, exchangeId);
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Debug($"UnmapAndDeleteGroup is failed.", nameof(UnmapAndDeleteGroup));
                PluginEntry.Logger?.Error(ex);
            }
        }

        public static GeometryElement GetGeometryElement(this Element element, ViewDetailLevel viewDetailLevel = ViewDetailLevel.Coarse, bool includeNonVisibleObjects = true, bool activeView = false)
        {
            try
            {
                // With activeView true, Options.View is set to the active graphical view and
                // viewDetailLevel is ignored; otherwise only the detail level is set. Any
                // exception returns null, which both geometry callers below treat as no geometry.
                Options topSolidOption = new Options();
                if (activeView)
                {
                    topSolidOption.View = GetActiveGraphicalView(element.Document);
                }
                else
                {
                    topSolidOption.DetailLevel = viewDetailLevel;
                }
                if (includeNonVisibleObjects)
                {
                    topSolidOption.IncludeNonVisibleObjects = true;
                }
                return element.get_Geometry(topSolidOption);
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return null;
        }

        public static List<GeometryInstance> GetGeometryInstance(this Element element)
        {
            try
            {
                // Uses the coarse default with non-visible objects included, and keeps only
                // top-level GeometryInstance objects; nested instances are not searched. Returns
                // an empty list when there is no geometry, and null only after a logged exception.
                GeometryElement sweep = element.GetGeometryElement();
                var sweepGeo = new List<GeometryInstance>();
                if (sweep == null)
                {
                    return sweepGeo;
                }
                foreach (GeometryObject gObj in sweep)
                {
                    if (gObj is GeometryInstance gIns)
                    {
                        sweepGeo.Add(gIns);
                    }
                }

                return sweepGeo;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return null;
        }

        public static List<GeometryObject> GetGeometryObjects(this Element element, ViewDetailLevel viewDetailLevel = ViewDetailLevel.Fine, bool includeNonVisibleObjects = true,
            bool activeView = false, bool useTransform = true, bool includeInstanceGeometry = true)
        {
            var geometryObjects = new List<GeometryObject>();
            try
            {
                // Defaults to fine detail, unlike GetGeometryElement's coarse default.
                // sweep.Count() enumerates the geometry once just to test emptiness.
                GeometryElement sweep = element.GetGeometryElement(viewDetailLevel, includeNonVisibleObjects, activeView);
                if (sweep == null || sweep.Count() == 0)
                {
                    return geometryObjects;
                }
                foreach (GeometryObject gObj in sweep)
                {
                    // Instance geometry is flattened one level: its visible members are added
                    // directly, and the instance object itself is never added.
                    if (gObj is GeometryInstance)
                    {
                        if (!includeInstanceGeometry)
                        {
                            continue;
                        }
                        GeometryInstance gInst = (GeometryInstance)gObj;
                        GeometryElement fromInst = null;

                        // With useTransform set and a conformal transform, GetInstanceGeometry
                        // gives objects placed in model coordinates. Otherwise GetSymbolGeometry
                        // returns them in the symbol's own coordinates, without the instance
                        // transform.
                        if (useTransform && gInst.Transform.IsConformal)
                        {
                            fromInst = gInst.GetInstanceGeometry();
                        }
                        else
                        {
                            fromInst = gInst.GetSymbolGeometry();
                        }
                        foreach (GeometryObject fromInstObj in fromInst)
                        {
                            if (fromInstObj.Visibility == Visibility.Visible)
                                geometryObjects.Add(fromInstObj);
                        }
                        continue;
                    }
                    // Solids, meshes and polylines are kept whatever their Visibility, curves only
                    // when Visible, and any other geometry type, such as points, is dropped.
                    if (gObj is Solid)
                    {
                        geometryObjects.Add(gObj);
                    }
                    else if (gObj is Mesh)
                    {
                        geometryObjects.Add(gObj);
                    }
                    else if (gObj is Curve)
                    {
                        if (gObj.Visibility == Visibility.Visible)
                            geometryObjects.Add(gObj);
                    }
                    else if (gObj is PolyLine)
                    {
                        geometryObjects.Add(gObj);
                    }
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            // Returns whatever was collected before an exception, never null.
            return geometryObjects;
        }

        /// <summary>
        /// Recursively traverses the GeometryInstance and returns the Solids that it is composed of
        /// </summary>
        public static List<GeometryObject> GetSolids(this GeometryInstance geometryInstance)
        {
            try
            {
                var solids = new List<GeometryObject>();

                // Walks the instance's geometry in model coordinates. Solids with positive volume
                // and meshes with triangles are kept, nested instances are recursed into, and
                // everything else, including zero-volume solids, is dropped.
                foreach (GeometryObject gObj in geometryInstance.GetInstanceGeometry())
                {
                    // && binds tighter than ||, so this reads (Solid with Volume > 0) or (Mesh
                    // with NumTriangles > 0).
                    if (gObj is Solid && ((Solid)gObj).Volume > 0 ||
                        gObj is Mesh && ((Mesh)gObj).NumTriangles > 0)
                    {
                        solids.Add(gObj);
                        continue;
                    }

                    if (gObj is GeometryInstance)
                    {
                        // A nested call returns null after a logged error; AddRange then throws
                        // ArgumentNullException, so the failure propagates and the outermost call
                        // also returns null.
                        solids.AddRange(((GeometryInstance)gObj).GetSolids());
                    }
                }
                return solids;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return null;
        }

        internal static FDXImportOptions CreateFDXImportOptions(this Document document)
        {
            // Use reflection to discover and invoke an available constructor of FDXImportOptions
            Type t = typeof(FDXImportOptions);
            try
            {
                // Reads constructors via reflection, including non-public ones, and invokes the
                // first, in the order GetConstructors returns them, that takes no arguments or a
                // single Document. If none fits, or invoking throws (logged in the catch), an
                // InvalidOperationException is thrown, so callers never receive null.
                var ctors = t.GetConstructors(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.CreateInstance;

                foreach (var ctor in ctors)
                {
                    var parameters = ctor.GetParameters();
                    // ctor() or ctor no args
                    if (parameters.Length == 0)
                    {
                        return (FDXImportOptions)Activator.CreateInstance(t, flags, null, new object[] { }, null);
                    }

                    // ctor(Document)
                    if (parameters.Length == 1 && parameters[0].ParameterType == typeof(Document))
                    {
                        return (FDXImportOptions)Activator.CreateInstance(t, flags, null, new object[] { document }, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error("Failed to discover FDXImportOptions constructors: " + ex.Message, nameof(CreateFDXImportOptions));
            }

            throw new System.InvalidOperationException("Unable to create FDXImportOptions instance. No suitable constructor found.");
        }

        internal static void SaveFamilyElementExchangeMap(this IRevitDocument idocument, string exchangeId, List<(IRevitElementId, string)> elementExchangeMap)
        {
            try
            {
                // Stores, per exchange id, a dictionary from element id value to a string, all
                // serialised as one JSON document on the FamilyElementExchangeMap storage. The
                // exchange's previous dictionary is replaced wholesale; if an element id appears
                // twice in elementExchangeMap, the later string wins.
                var dataStorage = GetOrCreateDataStorage(idocument.GetNativeElement<Document>(), FamilyElementExchangeMapSchema.GetSchema());
                var allMappings = GetFamilyElementExchangeMapCollection(dataStorage);

                var exchangeMappings = new Dictionary<long, string>();
                foreach (var mapping in elementExchangeMap)
                {
                    exchangeMappings[mapping.Item1.Value] = mapping.Item2;
                }

                allMappings[exchangeId] = exchangeMappings;
                SetFamilyElementExchangeMapCollection(dataStorage, allMappings);
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        internal static Dictionary<long, string> GetFamilyElementExchangeMap(this IRevitDocument idocument, string exchangeId)
        {
            try
            {
                // Returns a freshly deserialised dictionary for the exchange, or a new empty one
                // when the exchange is unknown or reading fails; edits to it persist only if
                // passed to SaveFamilyElementExchangeMap. The lookup goes through
                // GetOrCreateDataStorage and can therefore create a storage element.
                var dataStorage = GetOrCreateDataStorage(idocument.GetNativeElement<Document>(), FamilyElementExchangeMapSchema.GetSchema());
                var allMappings = GetFamilyElementExchangeMapCollection(dataStorage);

                if (allMappings.TryGetValue(exchangeId, out var exchangeMappings))
                {
                    return exchangeMappings;
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return new Dictionary<long, string>();
        }

        internal static bool RemoveFamilyElementExchangeMap(this IRevitDocument idocument, string exchangeId)
        {
            try
            {
                var dataStorage = GetOrCreateDataStorage(idocument.GetNativeElement<Document>(), FamilyElementExchangeMapSchema.GetSchema());
                var allMappings = GetFamilyElementExchangeMapCollection(dataStorage);

                // True only when an entry existed and was removed; unlike UnMapExchangeGroup, an
                // absent exchange returns false.
                if (allMappings.ContainsKey(exchangeId))
                {
                    allMappings.Remove(exchangeId);
                    SetFamilyElementExchangeMapCollection(dataStorage, allMappings);
                    return true;
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return false;
        }

        private static Dictionary<string, Dictionary<long, string>> GetFamilyElementExchangeMapCollection(DataStorage dataStorage)
        {
            var allMappings = new Dictionary<string, Dictionary<long, string>>();

            // Same read pattern as GetExchangeGroupCollection, with the ElementExchangeMap field
            // holding exchange id mapped to (element id mapped to string).
            var mappingEntity = dataStorage.GetEntity(FamilyElementExchangeMapSchema.GetSchema());
            if (mappingEntity != null && mappingEntity.Schema?.GUID == FamilyElementExchangeMapSchema.GetSchema().GUID)
            {
                string mappingInformation = mappingEntity.Get<string>("ElementExchangeMap");
                if (!string.IsNullOrEmpty(mappingInformation))
                {
                    allMappings = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<long, string>>>(mappingInformation);
                }
            }

            return allMappings ?? new Dictionary<string, Dictionary<long, string>>();
        }

        private static void SetFamilyElementExchangeMapCollection(DataStorage dataStorage, Dictionary<string, Dictionary<long, string>> allMappings)
        {
            var entity = new Entity(FamilyElementExchangeMapSchema.GetSchema());
            // Writes the full nested dictionary, so every exchange's map must be present in
            // allMappings or it is lost.
            entity.Set<string>("ElementExchangeMap", Newtonsoft.Json.JsonConvert.SerializeObject(allMappings));

            dataStorage.SetEntity(entity);
        }

        internal static void SaveExchangeFamilyNameMap(this IRevitDocument idocument, string exchangeId, string familyFileName)
        {
            try
            {
                var dataStorage = GetOrCreateDataStorage(idocument.GetNativeElement<Document>(), ExchangeFamilyNameMapSchema.GetSchema());
                var allMappings = GetExchangeFamilyNameMapCollection(dataStorage);
                // Overwrites any earlier family name for this exchange; DeleteExchangeFamily later
                // deletes the family whose Name equals this value.
                allMappings[exchangeId] = familyFileName;
                SetExchangeFamilyNameMapCollection(dataStorage, allMappings);
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        internal static string GetExchangeFamilyName(this IRevitDocument idocument, string exchangeId)
        {
            try
            {
                var dataStorage = GetOrCreateDataStorage(idocument.GetNativeElement<Document>(), ExchangeFamilyNameMapSchema.GetSchema());
                var allMappings = GetExchangeFamilyNameMapCollection(dataStorage);

                // Null means there is no entry or reading failed and was logged.
                if (allMappings.TryGetValue(exchangeId, out string familyName))
                {
                    return familyName;
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return null;
        }
        internal static void RemoveExchangeFamilyNameMap(this IRevitDocument idocument, string exchangeId)
        {
            try
            {
                var dataStorage = GetOrCreateDataStorage(idocument.GetNativeElement<Document>(), ExchangeFamilyNameMapSchema.GetSchema());
                var allMappings = GetExchangeFamilyNameMapCollection(dataStorage);

                // Storage is rewritten only when an entry was actually removed.
                if (allMappings.ContainsKey(exchangeId))
                {
                    allMappings.Remove(exchangeId);
                    SetExchangeFamilyNameMapCollection(dataStorage, allMappings);
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        private static Dictionary<string, string> GetExchangeFamilyNameMapCollection(DataStorage dataStorage)
        {
            var allMappings = new Dictionary<string, string>();

            var mappingEntity = dataStorage.GetEntity(ExchangeFamilyNameMapSchema.GetSchema());
            if (mappingEntity != null && mappingEntity.Schema?.GUID == ExchangeFamilyNameMapSchema.GetSchema().GUID)
            {
                // The FamilyNameMap field maps each exchange id to a family name; empty, missing
                // or JSON null data gives an empty dictionary.
                string mappingInformation = mappingEntity.Get<string>("FamilyNameMap");
                if (!string.IsNullOrEmpty(mappingInformation))
                {
                    allMappings = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(mappingInformation);
                }
            }

            return allMappings ?? new Dictionary<string, string>();
        }

        private static void SetExchangeFamilyNameMapCollection(DataStorage dataStorage, Dictionary<string, string> allMappings)
        {
            var entity = new Entity(ExchangeFamilyNameMapSchema.GetSchema());
            entity.Set<string>("FamilyNameMap", Newtonsoft.Json.JsonConvert.SerializeObject(allMappings));
            // Replaces the whole entity, as the other map writers do.
            dataStorage.SetEntity(entity);
        }

        /// <summary>
        /// Determines if an element is valid for exchange based on its category type and visibility.
        /// </summary>
        /// <param name="element">The element to validate.</param>
        /// <returns>True if the element is valid for exchange, false otherwise.</returns>
        public static bool IsElementValidForExchange(this Element element)
        {
            // Skip elements without categories
            if (element.Category == null)
                return false;

            // Skip RevitLinkInstance elements
            if (element is RevitLinkInstance)
                return false;

            // Skip elements not visible in UI
            if (!element.Category.IsVisibleInUI)
                return false;

            // Allow Model categories
            if (element.Category.CategoryType == CategoryType.Model)
                return true;

            // Allow Annotation elements that are Levels
            if (element.Category.CategoryType == CategoryType.Annotation && element is Level)
                return true;

            // Reached for every other category type and for annotation elements that are not
            // Levels. The checks run in order, so a link instance in a model category is rejected
            // before the CategoryType test.
            return false;
        }

    }
}
