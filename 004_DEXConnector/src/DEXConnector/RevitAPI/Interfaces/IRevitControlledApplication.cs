/*
 * Wraps the controlled application, offering only access to the native object.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IRevitControlledApplication
{
    T GetNativeElement<T>();
}
