using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Interfaces
{
    /// <summary>
    /// Carries both the view being left and the newly activated view, plus their document.
    /// </summary>
    interface IViewActivatedEventArgs
    {
        IRevitView RevitPreviousActiveView { get; }

        IRevitDocument RevitDocument { get; }

        IRevitView RevitCurrentActiveView { get; }

        /// <summary>
        /// Get native element.
        /// </summary>
        /// <typeparam name="T">Type to return</typeparam>
        T GetNativeElement<T>();
    }
}
