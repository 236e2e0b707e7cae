using Autodesk.Revit.UI;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models;

/// <summary>
///     Represents a Revit controlled application.
/// </summary>
internal class RevitControlledApplication : IRevitControlledApplication
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="RevitControlledApplication" /> class.
    /// </summary>
    /// <param name="uIControlledApplication">The UIControlledApplication object.</param>
    public RevitControlledApplication(UIControlledApplication uIControlledApplication)
    {
        UIControlledApplication = uIControlledApplication;
    }

    /// <summary>
    ///     Gets the UIControlledApplication object.
    /// </summary>
    public UIControlledApplication UIControlledApplication { get; }

    /// <summary>
    ///     Gets the native Revit element.
    /// </summary>
    public T GetNativeElement<T>()
    {
        // Going through object lets any T compile. Only UIControlledApplication, or a type it
        // derives from or implements, casts without an InvalidCastException.
        return (T)(object)UIControlledApplication;
    }
}
