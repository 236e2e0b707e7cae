/*
 * Declares turning progress events on, with an optional cancellation token, and off.
 */
using System.Runtime.CompilerServices;
using System.Threading;

namespace RevitConnector.RevitAPI.Interfaces;
internal interface IProgressReporter
{
  /// <summary>
  /// The compiler fills callerName with the calling member's name when it is omitted.
  /// </summary>
  void EnabledToggleProgressEvent(CancellationToken? cancellationToken, [CallerMemberName] string callerName = "");
  void DisableToggleProgressEvent();
}
