/*
 * Exposes the active UI document, main window handle and native application.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitApplication
{
    IRevitUIDocument ActiveUIDocument { get; }

    nint MainWindowHandle { get; }

    T GetNativeElement<T>();
}
