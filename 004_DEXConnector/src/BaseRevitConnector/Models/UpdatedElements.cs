/*
 * Groups element ids and transaction names recorded against one Revit document, stamped with a
 * fresh GUID and the local creation time.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BaseRevitConnector.Models
{
    public class UpdatedElements
    {
        public string TransactionId { get; }
        public DateTime TimeStamp { get; }

        public Document Document { get; set; }
        public List<ElementId> ElementIds { get; set; }
        public List<string> Transactions { get; set; }

        /// <summary>
        /// Both lists start empty, so they stay non-null until a caller replaces them.
        /// </summary>
        public UpdatedElements(Document document)
        {
            TransactionId = Guid.NewGuid().ToString();
            TimeStamp = DateTime.Now;
            Document = document;
            ElementIds = new List<ElementId>();
            Transactions = new List<string>();
        }
    }
}
