/*
 * Records and queries which Revit elements belong to which exchange, using the exchange-id calls
 * on each element. The update and set methods write ids without opening a transaction of their
 * own. The remove method wraps its removals in its own transaction and pauses the update monitor's
 * document-changed handling until it finishes. The query methods scan every non-type element in
 * the document and keep the ones linked to the given exchange. Every method except the remove
 * method logs exceptions and swallows them, and the queries then return an empty list.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using RevitConnector.RevitAPI.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitConnector.Helpers
{
    internal static class ExchangeElementMap
    {
        /// <summary>
        /// Tags each distinct existing element with one exchange id and skips ids that resolve to
        /// no element. An exception stops the loop, so elements tagged before the failure keep
        /// their new id.
        /// </summary>
        internal static void UpdateExchangeElementMap(IRevitDocument idocument, string exchangeId,
             List<long> revitElementIds)
        {
            // Unwraps the IRevitDocument wrapper to the Revit Document that element lookups need.
            Document document = idocument.GetNativeElement<Document>();

            try
            {
                    // Distinct means that for ids [5, 5, 9] SetExchangeId runs only for elements 5
                    // and 9.
                    foreach (long revitElementId in revitElementIds.Distinct())
                    {
                        Element revitElement = document.GetElement(revitElementId);

                        if (revitElement != null)
                        {
                            revitElement.SetExchangeId(exchangeId);
                        }
                    }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }

        internal static void RemoveExchangeElementMap(Document document, params string[] exchangeIds)
        {
            // A closed or otherwise invalid document makes the method return silently without
            // touching the monitor.
            if (!document.IsValidObject)
            {
                return;
            }
            try
            {
                // Turns off the monitor's document-changed handling while the removals run, and
                // the finally block turns it back on even if the removals fail.
                PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                using (Transaction transaction = new Transaction(document, "Updating Exchange Element Map"))
                {
                    transaction.Start();
                    foreach (string exchangeId in exchangeIds)
                    {
                        // Each exchange's element ids are gathered inside the open transaction,
                        // just before that exchange's id is removed from them.
                        var exeElements = GetExchangesElements(document, exchangeId);
                       
                        foreach (var exeElement in exeElements)
                        {
                            Element element = document.GetElement(exeElement);
                            if (element != null)
                            {
                                bool result = element.RemoveExchangeId(exchangeId);
                            }
                        }
                    }
                    // Any status other than Committed, such as a rollback, becomes an
                    // OperationCanceledException, which the catch below logs and rethrows.
                    if (transaction.Commit() != TransactionStatus.Committed)
                    {
                        throw new Autodesk.Revit.Exceptions.OperationCanceledException("The operation was canceled.");
                    }
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
                throw;
            }
            finally
            {
                PluginEntry._thisApp.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
            }
        }

        /// <summary>
        /// Returns the Id.Value of each linked element. A failure also yields an empty list, so
        /// callers cannot tell "no elements" from "query failed".
        /// </summary>
        internal static List<long> GetExchangesElements(Document document, string exchangeId)
        {
            try
            {         
                var elementsIdsToSend = new FilteredElementCollector(document).WhereElementIsNotElementType()
                                        .Where(n => n.IsAssociatedWithExchange(exchangeId)).ToList().Select(n => n.Id.Value).ToList(); ;
                return elementsIdsToSend;               
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return new List<long>();
        }

        /// <summary>
        /// Same filter as GetExchangesElements, but returns the Element objects instead of their
        /// ids.
        /// </summary>
        internal static List<Element> GetExchangeElements(Document document, string exchangeId)
        {
            try
            {
                var elementsIdsToSend = new FilteredElementCollector(document).WhereElementIsNotElementType()
                                        .Where(n => n.IsAssociatedWithExchange(exchangeId)).ToList() ;
                return elementsIdsToSend;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return new List<Element>();
        }

        internal static List<Element> GetElementsAssociatedWithExchange(Document document, string exchangeId)
        {
            try
            {
                var elementsIdsToSend = new FilteredElementCollector(document).WhereElementIsNotElementType()
                                        .Where(n => n.IsAssociatedWithExchange(exchangeId) && n.Category != null ).ToList();
                return elementsIdsToSend;
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
            return new List<Element>();
        }

        /// <summary>
        /// Turns the exchange-to-elements map around into element-to-exchanges and writes each
        /// element's full list in one call. For example, {"A":[1,2,2], "B":[2]} gives element 1 the
        /// list ["A"] and element 2 the list ["A","B"].
        /// </summary>
        internal static void SetExchangesElements(Document document, Dictionary<string, List<long>> exchangesElements)
        {
            try
            {
                // Removes duplicate ids within each exchange so an exchange is never added twice
                // to the same element.
                var grupExchangesElements = exchangesElements.ToDictionary(n => n.Key, n => n.Value.Distinct().ToList());
                var distictElementsIds = grupExchangesElements.SelectMany(n => n.Value).Distinct().ToList();
                var elementExchangesElements = new Dictionary<long, List<string>>();
                foreach (long elementId in distictElementsIds)
                {
                    elementExchangesElements[elementId] = new List<string>();
                    foreach (var exchangeElement in grupExchangesElements)
                    {
                        // Contains is a linear search, so the work grows with the number of
                        // elements times the number of exchanges times the length of each list.
                        if (exchangeElement.Value.Contains(elementId))
                        {
                            elementExchangesElements[elementId].Add(exchangeElement.Key);
                        }
                    }
                }    
                foreach(var elementExchanges in elementExchangesElements)
                {
                    var Element = document.GetElement(elementExchanges.Key);
                    // Ids that no longer resolve to an element are skipped.
                    if (Element != null)
                    {
                        Element.SetExchangeId(elementExchanges.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error(ex);
            }
        }
    }
}
