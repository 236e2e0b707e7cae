/*
 * Builds wrappers around new native Revit objects from wrapped arguments. Each method unwraps the
 * document or id with GetNativeElement, constructs the Revit object and returns it in its wrapper.
 * Nothing is cached, so each call gives a new object.
 */
using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Creates the wrappers of Revit objects that callers make themselves.
/// </summary>
internal class RevitFactory : IRevitFactory
{
    public IRevitTransaction CreateTransaction(IRevitDocument document, string name) =>
        new RevitTransaction(new Transaction(document.GetNativeElement<Document>(), name));

    public IRevitTransactionGroup CreateTransactionGroup(IRevitDocument document, string name) =>
        new RevitTransactionGroup(new TransactionGroup(document.GetNativeElement<Document>(), name));

    public IRevitSubTransaction CreateSubTransaction(IRevitDocument document) =>
        new RevitSubTransaction(new SubTransaction(document.GetNativeElement<Document>()));

    public IRevitElementCollector CreateElementCollector(IRevitDocument document) =>
        new RevitElementCollector(new FilteredElementCollector(document.GetNativeElement<Document>()));

    /// <summary>
    /// Collects only the elements visible in the given view; viewId must not be null.
    /// </summary>
    public IRevitElementCollector CreateElementCollector(IRevitDocument document, IRevitElementId viewId) =>
        new RevitElementCollector(new FilteredElementCollector(document.GetNativeElement<Document>(), viewId.GetNativeElement<ElementId>()));

    public IRevitElementId CreateElementId(long value) => new RevitElementId(value);

    /// <summary>
    /// The enum's numeric value becomes the id value, so its values must equal Revit's built-in
    /// category ids.
    /// </summary>
    public IRevitElementId CreateElementId(RevitBuiltInCategory category) => new RevitElementId((long)category);

    public IRevitFDXExportOptions CreateFDXExportOptions() => new RevitFDXExportOptions();

    public IRevitElementMulticategoryFilter CreateElementMulticategoryFilter(IList<IRevitElementId> categoryIds) =>
        new RevitElementMulticategoryFilter(categoryIds);

    /// <summary>
    /// Gives a new wrapper on each read; compare ids with Equals rather than ==, because
    /// RevitElementId equality is by value.
    /// </summary>
    public IRevitElementId InvalidElementId => new RevitElementId(ElementId.InvalidElementId);
}
