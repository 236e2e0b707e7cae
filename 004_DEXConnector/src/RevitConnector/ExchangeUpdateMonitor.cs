/*
 * Tracks which data exchanges need updating after edits in open Revit documents. The constructor
 * subscribes to change, save, save-as, close and open events. Each change adds a record of touched
 * element ids and transaction names to a pending list, and each undo removes matching names from
 * the newest records. GetModifiedExchanges later turns pending records into views where the
 * elements are visible, then marks exchanges bound to those views as modified, keyed by exchange
 * id. Saving writes this state through the storage object, opening reads it back, and closing
 * drops the entries for that document's exchanges.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using BaseRevitConnector.Models;
using RevitConnector.Helpers;
using RevitConnector.Models;
using RevitConnector.RevitAPI.Models;
using RevitConnector.RevitAPI.Interfaces;
using Revit.Async;

namespace RevitConnector
{
    internal class ExchangeUpdateMonitor : IExchangeUpdateMonitor
    {
        /// <summary>
        /// Pending change records, each with a document, element ids and transaction names.
        /// GetModifiedExchanges consumes and removes them, undo trims them, and closing a document
        /// drops its records.
        /// </summary>
        private List<UpdatedElements> updatedElements = new();
        /// <summary>
        /// Exchange id to modified entry. Transaction names are appended at the end of each entry's
        /// list, and undo removes names from that end.
        /// </summary>
        private Dictionary<string, UpdatedExchange> modifiedExchanges = new();
        private readonly ExchangeUpdateMonitorStorage exchangeUpdateMonitorStorage;
        private UIControlledApplication revitApplication;

        public ExchangeUpdateMonitor(UIControlledApplication revitApplication)
        {
            this.revitApplication = revitApplication;
            // Created before the event subscriptions below, so the open and save handlers can
            // already use it.
            exchangeUpdateMonitorStorage = new ExchangeUpdateMonitorStorage(this);
            this.revitApplication.ControlledApplication.DocumentChanged += OnRevitDocumentChanged;
            this.revitApplication.ControlledApplication.DocumentSavingAs += OnDocumentSavingAs;
            this.revitApplication.ControlledApplication.DocumentSaving += OnDocumentSaving;
            this.revitApplication.ControlledApplication.DocumentClosing += OnDocumentClosing;
            this.revitApplication.ControlledApplication.DocumentOpened += OnDocumentOpened;
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            try
            {
                // Entries already in memory take priority: a file entry is added only when its
                // exchange id is not yet a key.
                var modifiedExchangesFromFile = exchangeUpdateMonitorStorage.ReadModifiedExchangeList(e.Document);
                foreach (var modifiedExchange in modifiedExchangesFromFile)
                {
                    if (!modifiedExchanges.ContainsKey(modifiedExchange.Exchange))
                    {
                        modifiedExchanges[modifiedExchange.Exchange] = new UpdatedExchange
                        {
                            Exchange = modifiedExchange.Exchange,
                            Transactions = modifiedExchange.Transactions,

                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while reading storage is logged and swallowed so opening continues;
                // entries added before the failure stay in place.
                PluginEntry.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Removes an updatedElement from updatedElements
        /// </summary>
        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // This handler has no try/catch, so an exception from reading the exchange list stops
            // it before the pending records are cleared.
            var exchangeList = ExchangeManager.ReadExchangeList(e.Document);
            foreach (var exchange in exchangeList)
            {
                if (modifiedExchanges.ContainsKey(exchange.ExchangeID))
                {
                    modifiedExchanges.Remove(exchange.ExchangeID);
                }
            }
            // Records are matched with IsDocumentSame rather than by reference.
            updatedElements.RemoveAll(n => n.Document.IsDocumentSame(e.Document));

        }

        /// <summary>
        /// Event fires when document/project file is about to be saved from Revit model.
        /// </summary>
        private void OnDocumentSaving(object sender, DocumentSavingEventArgs e)
        {
            DocumentSaveHandler(e.Document);
        }

        /// <summary>
        /// Event is raised when a Document is about to be saved as another name
        /// </summary>
        private void OnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
        {
            DocumentSaveHandler(e.Document);
        }

        private void OnRevitDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // The same captured names are used either to match against recorded transactions on
            // undo or to tag a new record.
            var transactionNames = e.GetTransactionNames().ToList();
            // Only these two operations count as an undo; every other operation, including a redo,
            // is recorded as a new change.
            if (e.Operation == UndoOperation.TransactionGroupRolledBack || e.Operation == UndoOperation.TransactionUndone) //if a transaction was undone
            {
                UndoModifiedExchanges(transactionNames);
            }
            else
            {
                HandleDocumentChanges(e, transactionNames);
            }
        }

        /// <summary>
        /// Gets triggered when user do any changes to an exchange modified details in any views
        /// </summary>
        private void HandleDocumentChanges(DocumentChangedEventArgs e, List<string> transactions)
        {
            var doc = e.GetDocument();
            var totalModifiedItems = new List<ElementId>();
            // The loop variable holds the resolved Element, not an id; ids that resolve to null
            // match neither case.
            foreach (var id in e.GetModifiedElementIds().Select(e.GetDocument().GetElement))
            {
                switch (id)
                {
                case ElementType elementType:
                    //Change in the system browser's element type name will not get notified to all elements of that type.
                    //So, need handling differently.
                    var allElements = GetElementIds(elementType);
                    // The expansion is by category, not by type: changing one wall type records
                    // every wall instance in the document.
                    totalModifiedItems.AddRange(allElements);
                    break;
                case Autodesk.Revit.DB.View:
                    // Modified views and types are also added again by the next line, so the list
                    // can hold duplicates; nothing removes them.
                    totalModifiedItems.Add(id.Id);
                    break;
                }
            }
            totalModifiedItems.AddRange(e.GetModifiedElementIds());
            totalModifiedItems.AddRange(e.GetAddedElementIds());
            // Deleted ids can no longer be resolved to elements, so the active graphical view's id
            // is recorded instead, which ties the deletion to that view later.
            if (e.GetDeletedElementIds().Any() && e.GetDocument().GetActiveGraphicalView() != null)
            {
                totalModifiedItems.Add(e.GetDocument().GetActiveGraphicalView().Id);
            }

            // A change that touched no ids adds no record, so its transaction names never enter
            // the pending list.
            if (totalModifiedItems.Count > 0)
            {
                updatedElements.Add(new UpdatedElements(doc)
                {
                    ElementIds = totalModifiedItems,
                    Transactions = transactions.ToList()
                });
            }
        }

        /// <summary>
        /// Common method to handle project saved and save as events
        /// </summary>
        private void DocumentSaveHandler(Document doc)
        {
            // When the add-in flag is set, the storage write is skipped; the flag is reset below
            // in every case, so one flag skips only one save.
            if (!PluginEntry._savedByAddin)
            {
                // Fire-and-forget: the save event returns at once, and RevitTask.RunAsync runs the
                // storage write back in the Revit API context; any failure is only logged.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await RevitTask.RunAsync(() =>
                        {
                            // True when records remain that GetModifiedExchanges has not yet
                            // consumed.
                            var anyElementModified = updatedElements.Count > 0;
                            exchangeUpdateMonitorStorage.SaveModifiedExchangeIdToStorage(doc, anyElementModified, true);
                        });
                    }
                    catch (Exception ex)
                    {
                        PluginEntry.Logger?.Error(ex);
                    }
                });
            }
            PluginEntry._savedByAddin = false;
        }

        /// <summary>
        /// Gets ids of the given element type
        /// </summary>
        private List<ElementId> GetElementIds(ElementType elementType)
        {
            var elementIdsOfType = new List<ElementId>();
            // An element type with no category expands to nothing.
            if (elementType.Category == null)
                return elementIdsOfType;

            try
            {
                var categoryFilter = new ElementCategoryFilter(elementType.Category.Id);
                // Collects instances, not types, of the whole category across the entire document.
                elementIdsOfType = new FilteredElementCollector(elementType.Document).WherePasses(categoryFilter)
                    .WhereElementIsNotElementType().ToElementIds().ToList();
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }

            return elementIdsOfType;
        }

        /// <summary>
        /// Removes undone transactions from the updated elements or the modified exchanges
        /// </summary>
        private void UndoModifiedExchanges(List<string> transactions)
        {
            // Pending records are trimmed first; modified exchanges are trimmed only when no
            // records are pending, so one undo never touches both.
            if (updatedElements.Count > 0)
            {
                // matched[j] ensures each undone name is consumed at most once across all records.
                var matched = new bool[transactions.Count];
                // Records are walked newest first. Example: records A=[t1] and B=[t2,t3] with
                // undone names [t3,t2]. t3 matches B's last name and is removed, then t2 matches
                // and is removed. B is now empty and every name is matched, so the search stops,
                // the filter drops B, and A stays.
                for (int i = updatedElements.Count - 1; i >= 0; i--)
                {
                    var updatedElement = updatedElements[i];
                    var completeSearch = false;
                    for (var j = 0; j < transactions.Count; j++)
                    {
                        if (!matched[j])
                        {
                            var transaction = transactions[j];
                            if (updatedElement.Transactions.LastOrDefault() == transaction)
                            {
                                matched[j] = true;
                                updatedElement.Transactions.RemoveAt(updatedElement.Transactions.Count - 1);
                            }
                            else
                            {
                                // The first name that does not match the record's last transaction
                                // ends the whole search, not just this record. For example,
                                // undoing [t2] while B ends in t3 removes nothing.
                                completeSearch = true;
                                break;
                            }

                            // Once a record is exhausted, the remaining unmatched names are tried
                            // against the next older record.
                            if (updatedElement.Transactions.Count == 0)
                                break;
                        }
                    }

                    if (completeSearch)
                        break;

                    if (Array.TrueForAll(matched, b => b))
                        break;
                }

                // Records with no transactions left are discarded; partly trimmed records stay.
                updatedElements = updatedElements.Where(n => n.Transactions.Count > 0).ToList();

            }
            else if (modifiedExchanges.Count > 0)
            {
                var matched = new bool[transactions.Count];
                // Key snapshot walked from its end, using the same matching rules as the records
                // above.
                var modifiedExchangeIds = modifiedExchanges.Keys.ToList();
                for (int i = modifiedExchangeIds.Count - 1; i >= 0; i--)
                {
                    var modifiedExchange = modifiedExchanges[modifiedExchangeIds[i]];
                    var completeSearch = false;
                    for (var j = 0; j < transactions.Count; j++)
                    {
                        if (!matched[j])
                        {
                            var transaction = transactions[j];
                            if (modifiedExchange.Transactions.LastOrDefault() == transaction)
                            {
                                matched[j] = true;
                                modifiedExchange.Transactions.RemoveAt(modifiedExchange.Transactions.Count - 1);
                            }
                            else
                            {
                                completeSearch = true;
                                break;
                            }

                            if (modifiedExchange.Transactions.Count == 0)
                                break;
                        }
                    }

                    if (completeSearch)
                        break;

                    if (Array.TrueForAll(matched, b => b))
                        break;
                }

                // Exchanges with no transactions left are removed. The keys are first copied with
                // ToList, so the dictionary is not changed while it is being enumerated.
                foreach (var id in modifiedExchanges.Where(kvp => kvp.Value.Transactions.Count == 0).Select(kvp => kvp.Key).ToList())
                {
                    modifiedExchanges.Remove(id);
                }
            }
        }


        /// <summary>
        /// Method to enable and disable the OnRevitDocumentChanged event handler
        /// </summary>
        public void SetRevitDocumentChangedEvent(bool enable)
        {
            try
            {
                if (enable)
                {
                  // Removing first keeps a repeated enable from subscribing the handler twice;
                  // removing a handler that is not subscribed has no effect.
                  revitApplication.ControlledApplication.DocumentChanged -= OnRevitDocumentChanged;
                  revitApplication.ControlledApplication.DocumentChanged += OnRevitDocumentChanged;
                }
                else
                {
                    revitApplication.ControlledApplication.DocumentChanged -= OnRevitDocumentChanged;
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Gets the exchanges that need to be updated
        /// </summary>
        internal List<UpdatedExchange> GetModifiedExchanges()
        {
            // With nothing pending, the current modified entries are returned unchanged.
            if (updatedElements != null && updatedElements.Any())
            {
                var docs = Utilities.GetOpenDocuments();
                foreach (var iDoc in docs)
                {
                    var doc = iDoc.GetNativeElement<Document>();
                    // Documents without an active graphical view are skipped, and their records
                    // stay pending.
                    if (doc.GetActiveGraphicalView() == null) continue;
                    // Views of exchanges not created from a read, resolved in this document; ids
                    // that do not resolve to a view here are dropped.
                    var validViews = Globals.Exchanges
                        .Where(exchange => !exchange.IsExchangeFromRead)
                        .Select(exchange => exchange.ViewId)
                        .Distinct()
                        .ToList()
                        .Select(id =>
                        doc.GetElement(new ElementId(id)) as Autodesk.Revit.DB.View)
                        .Where(n => n != null)
                        .ToList();
                    var updatedElementInThisDoc = updatedElements.Where(n => n.Document.IsDocumentSame(doc)).ToList();
                    if (!updatedElementInThisDoc.Any()) continue;
                    // Each pair from FindAllViewsWhereAllElementsVisible is used as element
                    // (Item1) and view (Item2). Pairs without a view are dropped, and the rest are
                    // grouped by view id, so each iteration handles one view with its pairs.
                    foreach (var element in updatedElementInThisDoc
                        .SelectMany(c => c.ElementIds)
                        .ToList().Select(doc.GetElement)
                        .Where(element => element != null && element.Category != null)
                        .ToList().FindAllViewsWhereAllElementsVisible(validViews)
                        .Where(n => n.Item2 != null).GroupBy(n => n.Item2.Id).ToDictionary(n => n.Key, n => n.ToList()))
                    {
                        var modifiedUpdatedElements = new List<UpdatedElements>();
                        // A record containing several of these elements is added more than once;
                        // the grouping below removes the duplicates.
                        foreach (var item in element.Value)
                            modifiedUpdatedElements.AddRange(updatedElementInThisDoc.Where(n => n.ElementIds.Contains(item.Item1.Id)));

                        // One record per TransactionId, newest TimeStamp first, flattened.
                        // Example: R1 (time 1, [a]) and R2 (time 2, [b,c]) give [b,c,a].
                        var transactions = modifiedUpdatedElements
                            .GroupBy(n => n.TransactionId) // Group by unique ID
                            .Select(n => n.First())
                            .OrderByDescending(n => n.TimeStamp)
                            .Select(n => n.Transactions)
                            .SelectMany(n => n)
                            .ToList();
                        AddModifiedExchangesForModifiedView(transactions, new RevitView(doc.GetElement(element.Key) as Autodesk.Revit.DB.View));
                    }

                    // Every record of this document is removed after processing, including records
                    // whose elements were visible in no valid view, so they are not looked at
                    // again.
                    foreach (var up in updatedElementInThisDoc)
                        updatedElements.Remove(up);
                }
            }
            
            return modifiedExchanges.Values.ToList();
        }

        public void AddModifiedExchangesForModifiedView(List<string> transactions, IRevitView iview)
        {
            var view = iview.GetNativeElement<Autodesk.Revit.DB.View>();
            // Only exchanges stored in the view's own document and bound to this exact view are
            // considered.
            foreach (var exchange in ExchangeManager.ReadExchangeList(view.Document)
                         .Where(ex => ex.ViewId == view.Id.Value).ToList())
            {
                // With a category list, a new entry is created only when the view shows at least
                // one non-type element in a listed category. An existing entry gets the
                // transactions appended whether or not such an element exists.
                if (exchange.Categories?.Count > 0)
                {
                    try
                    {
                        // The view-scoped collector limits the check to elements visible in this
                        // view.
                        if (new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType()
                            .Cast<Autodesk.Revit.DB.Element>().Where(ele => ele != null && ele.Category != null && exchange.Categories.Contains(ele.Category.Id.Value)).ToList().Any() && !modifiedExchanges.ContainsKey(exchange.ExchangeID))
                        {
                            modifiedExchanges[exchange.ExchangeID] = new UpdatedExchange
                            {
                                Exchange = exchange.ExchangeID, Transactions = transactions.ToList()
                            };
                        }
                        else
                        {
                            if (modifiedExchanges.TryGetValue(exchange.ExchangeID, out var value))
                            {
                                value.Transactions?.AddRange(transactions);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PluginEntry.Logger?.Error(ex);
                    }
                }
                else
                {
                    // An exchange without categories is marked by any change attributed to its
                    // view.
                    if (!modifiedExchanges.ContainsKey(exchange.ExchangeID))
                    {
                        modifiedExchanges[exchange.ExchangeID] = new UpdatedExchange
                        {
                            Exchange = exchange.ExchangeID, Transactions = transactions.ToList()
                        };
                    }
                    else
                    {
                        modifiedExchanges[exchange.ExchangeID].Transactions?.AddRange(transactions);
                    }
                }
            }

        }

        /// <summary>
        /// Method to remove an exchange from modified exchanges. This will be called when the exchange was updated
        /// </summary>
        public void RemoveExchangeAsModified(string exchangeId)
        {
            // An id that is not present is ignored.
            if (modifiedExchanges.ContainsKey(exchangeId))
            {
                modifiedExchanges.Remove(exchangeId);
            }
        }

        /// <summary>
        /// Method to check if an exchange is ready to update.
        /// </summary>
        public bool IsExchangeReadyForUpdate(string exchangeId)
        {
            // Calling GetModifiedExchanges here also consumes the pending records as a side
            // effect, so checking readiness changes the monitor's state.
            return GetModifiedExchanges().FirstOrDefault(n => n.Exchange == exchangeId) != null;
        }

    }
}
