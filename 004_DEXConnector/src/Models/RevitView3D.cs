using Autodesk.Revit.DB;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
    /// <summary>
    /// Represents a 3D view of the Revit document.
    /// </summary>
    internal class RevitView3D : RevitView, IRevitView3D
    {
        private readonly View3D _view3D;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitView3D"/> class.
        /// </summary>
        /// <param name="view3D">The 3D view.</param>
        public RevitView3D(View3D view3D)
            : base(view3D)
        {
            _view3D = view3D;
        }

        /// <summary>
        /// Get the native Revit view element.
        /// </summary>
        /// <typeparam name="T">The 3D view element.</typeparam>
        public override T GetNativeElement<T>()
        {
            // Casting through object lets the generic return compile. A T that View3D cannot be
            // cast to throws InvalidCastException.
            return (T)(object)_view3D;
        }
    }
}
