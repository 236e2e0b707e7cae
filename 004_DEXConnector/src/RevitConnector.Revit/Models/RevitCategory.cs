using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Represents a category in the Revit API.
/// </summary>
internal class RevitCategory : IRevitCategory
{
    /// <summary>
    ///     The native Revit category.
    /// </summary>
    private readonly Autodesk.Revit.DB.Category _category;

    /// <summary>
    ///     Initializes a new instance of the <see cref="RevitCategory" /> class.
    /// </summary>
    /// <param name="category">The native Revit category.</param>
    internal RevitCategory(Autodesk.Revit.DB.Category category)
    {
        _category = category;
    }

    /// <summary>
    ///     Gets the category ID.
    /// </summary>
    public IRevitElementId Id => new RevitElementId(_category.Id);

    /// <summary>
    ///     Gets the name of the category.
    /// </summary>
    public string Name => _category.Name;

    /// <summary>
    ///     Gets the category.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="categoryId">The category ID.</param>
    /// <returns>The category.</returns>
    public static IRevitCategory GetCategory(IRevitDocument document, IRevitElementId categoryId)
    {
        // Both arguments must wrap native Revit objects. Otherwise these casts throw before any
        // lookup happens.
        Autodesk.Revit.DB.Document d = document.GetNativeElement<Autodesk.Revit.DB.Document>();
        ElementId id = categoryId.GetNativeElement<ElementId>();
        Autodesk.Revit.DB.Category category = Autodesk.Revit.DB.Category.GetCategory(d, id);
        // Category.GetCategory gives null when the id names no category in this document. Callers
        // then get null, never a wrapper around null.
        if (category == null)
        {
            return null;
        }

        return new RevitCategory(category);
    }

    /// <summary>
    ///     Gets the native Revit element.
    /// </summary>
    public T GetNativeElement<T>()
    {
        // This succeeds only for Category or a type it derives from or implements. Any other T
        // throws InvalidCastException.
        return (T)(object)_category;
    }
}
