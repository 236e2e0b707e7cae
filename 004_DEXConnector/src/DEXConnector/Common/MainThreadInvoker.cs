/*
 * Implements IMainThreadInvoker by passing the async delegate to RevitTask.RunAsync, so it runs in
 * Revit's API context, and awaiting its result.
 */
using System;
using Revit.Async;
using System.Threading.Tasks;
using Autodesk.DataExchange.UI.Core.Interfaces;

namespace RevitConnector.Common;

internal class MainThreadInvoker : IMainThreadInvoker
{
    public async Task<T> InvokeAsync<T>(Func<Task<T>> func)
    {
        return await RevitTask.RunAsync(() => { return func(); });
    }
}
