/*
 * Creates wrappers for a document: transactions, transaction groups, subtransactions, element
 * collectors, element ids, export options and multicategory filters, and exposes the invalid
 * element id.
 */
using RevitConnector.RevitAPI.Enums;
namespace RevitConnector.RevitAPI.Interfaces;
internal interface IRevitFactory
{
    IRevitTransaction CreateTransaction(IRevitDocument document, string name);

    IRevitTransactionGroup CreateTransactionGroup(IRevitDocument document, string name);

    IRevitSubTransaction CreateSubTransaction(IRevitDocument document);

    IRevitElementCollector CreateElementCollector(IRevitDocument document);

    /// <summary>
    /// This collector overload also takes a view id; element ids can be built from a raw long or
    /// from a RevitBuiltInCategory.
    /// </summary>
    IRevitElementCollector CreateElementCollector(IRevitDocument document, IRevitElementId viewId);

    IRevitElementId CreateElementId(long value);

    IRevitElementId CreateElementId(RevitBuiltInCategory category);

    IRevitFDXExportOptions CreateFDXExportOptions();

    IRevitElementMulticategoryFilter CreateElementMulticategoryFilter(System.Collections.Generic.IList<IRevitElementId> categoryIds);

    IRevitElementId InvalidElementId { get; }

}
