using Autodesk.Revit.UI.Events;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

using View = Autodesk.Revit.DB.View;

/// <summary>
///     Provides data for the view activated event.
/// </summary>
internal class RevitViewActivatedEventArgs : IViewActivatedEventArgs
{
    public RevitViewActivatedEventArgs(ViewActivatedEventArgs viewActivatedEventArgs)
    {
        ViewActivatedEventArgs = viewActivatedEventArgs;
    }

    /// <summary>
    ///     Gets the <see cref="ViewActivatedEventArgs" /> object.
    /// </summary>
    public ViewActivatedEventArgs ViewActivatedEventArgs { get; }

    public IRevitDocument RevitDocument => new RevitDocument(ViewActivatedEventArgs.Document);

    public IRevitView RevitCurrentActiveView => Wrap(ViewActivatedEventArgs.CurrentActiveView);

    /// <summary>
    ///     Gets the view that was active before, or null when there was none.
    /// </summary>
    public IRevitView RevitPreviousActiveView => Wrap(ViewActivatedEventArgs.PreviousActiveView);

    /// <summary>
    ///     Gets the native Revit element.
    /// </summary>
    public T GetNativeElement<T>()
    {
        return (T)(object)ViewActivatedEventArgs;
    }

    private static IRevitView Wrap(View view) => view is null ? null : (IRevitView)Models.RevitDocument.WrapElement(view);
}
