/*
 * Closing-event data: the closing document wrapper and the native arguments.
 */
namespace RevitConnector.RevitAPI.Interfaces;

internal interface IDocumentClosingEventArgs
{
  IRevitDocument RevitDocument { get; }
  T GetNativeElement<T>();
}
