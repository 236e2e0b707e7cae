using Autodesk.Revit.UI;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Class for Revit UIApplication.
/// </summary>
internal class RevitApplication : IRevitApplication
{
    /// <summary>
    ///     Revit Application.
    /// </summary>
    private readonly UIApplication _application;

    /// <summary>
    ///     Initializes a new instance of the <see cref="RevitApplication" /> class.
    /// </summary>
    /// <param name="application">Revit application.</param>
    public RevitApplication(UIApplication application)
    {
        _application = application;
    }

    /// <summary>
    ///     Gets an interface for a Revit UI document.
    /// </summary>
    public IRevitUIDocument ActiveUIDocument => new RevitUIDocument(_application.ActiveUIDocument);

    /// <summary>
    ///     Gets the main window handle to the Application instance.
    /// </summary>
    public IntPtr MainWindowHandle => _application.MainWindowHandle;

    /// <summary>
    ///     Gets the native Revit element.
    /// </summary>
    public T GetNativeElement<T>()
    {
        // Casting through object lets any T compile. Only UIApplication, or a type it derives from
        // or implements, succeeds. Any other T throws InvalidCastException at runtime.
        return (T)(object)_application;
    }
}
