using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using RevitConnector.Helpers;
using RevitConnector.Models;

namespace RevitConnector
{
    internal class ExchangeUpdateMonitorStorage
    {
        private readonly ExchangeUpdateMonitor exchangeUpdateMonitor;

        public ExchangeUpdateMonitorStorage(ExchangeUpdateMonitor exchangeUpdateMonitor)
        {
            this.exchangeUpdateMonitor = exchangeUpdateMonitor;
        }

        /// <summary>
        ///     Writes a document update to storage in this instance of Revit.
        /// </summary>
        /// <param name="doc">The document to write to</param>
        /// <param name="updatedElements">If there are updated elements to save</param>
        public void SaveModifiedExchangeIdToStorage(Document doc, bool updatedElements, bool isAutoSaveDocument = true)
        {
            try
            {
                if (!doc.IsValidObject)
                {
                    return;
                }

                // Change tracking is paused while the add-in writes its own transaction. The
                // finally block turns it back on for every path, including the early return for an
                // invalid document.
                exchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                using (var transaction = new Transaction(doc, "FDX Modified Exchange List"))
                {
                    // start transaction
                    transaction.Start();

                    // write changes
                    WriteModifiedExchangeId(doc, updatedElements);

                    // commit transaction.
                    transaction.Commit();
                }
                // Set before Save so the document events can tell that this save came from the
                // add-in. The flag is set even when no save follows.
                PluginEntry._savedByAddin = true;
                if (doc.IsDocumentSaved() && isAutoSaveDocument)
                {
                    // saving documents on the background requires a boolean to signal to our DocumentClosing Event
                    // that savings are currently happening and to handle the savings.
                    doc.Save();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers get no sign that the write or the
                // save failed.
                PluginEntry.Logger?.Error(e.Message, nameof(SaveModifiedExchangeIdToStorage));
            }
            finally
            {
                exchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
            }
        }

        /// <summary>
        ///     Reads and return the list of modified exchange stored
        /// </summary>
        /// <param name="doc">The document to read from</param>
        /// <returns>The list of modified exchanges stored in the document</returns>
        public List<UpdatedExchange> ReadModifiedExchangeList(Document doc)
        {
            var entity = ExchangeManager.GetSchemaEntity(doc, ModifiedExchangeListSchema.GetSchema());
            // A missing or invalid entity yields an empty list rather than null.
            if (entity == null || !entity.IsValid())
            {
                return new List<UpdatedExchange>();
            }

            var exchanges = new List<UpdatedExchange>();
            var modifiedExchangeJson = entity.Get<string>("ModifiedExchangeList");
            if (!string.IsNullOrWhiteSpace(modifiedExchangeJson))
            {
                // The stored value is a comma-joined list of exchange ids, as written by
                // WriteModifiedExchangeId. Blank entries are skipped.
                foreach (var exchangeId in modifiedExchangeJson.Split(','))
                {
                    if (!string.IsNullOrWhiteSpace(exchangeId))
                    {
                        // Each read creates a new random transaction id, so two reads of the same
                        // document give different transaction ids.
                        exchanges.Add(new UpdatedExchange() { Exchange = exchangeId, Transactions = new List<string>() { Guid.NewGuid().ToString() } });
                    }
                }
            }
            return exchanges;
        }

        /// <summary>
        ///     Save the exchange id storage
        /// </summary>
        /// <param name="doc">The document to write to</param>
        /// <param name="updatedElements">True, if elements were updated</param>
        public void WriteModifiedExchangeId(Document doc, bool updatedElements)
        {
            // this is the id that all datastorages should have.
            Guid modifiedExchangeStorageId = new Guid("{d5ec174e-6367-4b6c-acc6-aa3b9894332b}");

            // The exchange list is reloaded from the document only when the in-memory list is
            // empty.
            if (updatedElements && Globals.Exchanges.Count == 0)
            {
                Globals.Exchanges = ExchangeManager.ReadExchangeList(doc);
            }

            // get or create data storage
            var dataStorage = ExchangeManager.GetDataStorage(doc);
            if (dataStorage == null)
            {
                // DataStorage.Create and SetEntity modify the document, so the caller must already
                // have started a transaction.
                dataStorage = DataStorage.Create(doc);
            }

            // create new modified exchange list entity
            var modifiedExchangeListEntity = new Entity(ModifiedExchangeListSchema.GetSchema());
            var updatedExchanges = exchangeUpdateMonitor.GetModifiedExchanges();
            var documentExchanges = ExchangeManager.ReadExchangeList(doc);
            // Only modified exchanges still listed in the document are kept, matched
            // case-sensitively. For example, modified {A,B} and document {B,C} keep only B.
            var filteredExchanges = updatedExchanges.Where(exc => (documentExchanges.Any(exchange => string.Equals(exchange.ExchangeID, exc.Exchange)))).ToList();
            // With no matches this is an empty string, which reads back as an empty list.
            var modifiedExchangesListString = string.Join(",", filteredExchanges.Select(n => n.Exchange));

            modifiedExchangeListEntity.Set("ModifiedExchangeList", modifiedExchangesListString);

            // create new master id entity
            var masterIdEntity = new Entity(DataStorageUniqueIdSchema.GetSchema());
            masterIdEntity.Set("Id", modifiedExchangeStorageId);

            // store the new entities
            dataStorage.SetEntity(masterIdEntity);
            // SetEntity overwrites any entity of the same schema, so the list is replaced, not
            // appended.
            dataStorage.SetEntity(modifiedExchangeListEntity);
        }
    }
}
