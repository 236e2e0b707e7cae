using Grpc.Core;

#nullable enable

namespace Autodesk.GeometryUtilitiesService.Services.Infrastructure;

/// <summary>
/// Execution context that runs a single-parameter closure, action(CancellationToken) → T,
/// with thread-safety and cancellation-token management.
/// The GeometryUtilities SDK is NOT thread-safe, so all calls go through a single Lock.
/// </summary>
public sealed class ExecutionContext
{
    /// <summary>
    /// _lock serialises every call, because the SDK is not thread-safe. _ctsLock guards only
    /// _activeCts, so CancelActiveOperation can run while another request holds _lock.
    /// </summary>
    private readonly System.Threading.Lock _lock = new();
    private readonly object _ctsLock = new();
    private volatile System.Threading.CancellationTokenSource? _activeCts;

    public CancellationToken BeginCancellableOperation(ServerCallContext context)
    {
        lock (_ctsLock)
        {
            _activeCts?.Dispose();
            _activeCts = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken);
            return _activeCts.Token;
        }
    }

    public void EndCancellableOperation(CancellationTokenSource cts)
    {
        lock (_ctsLock)
        {
            // Clear the field only if it is still this source, so a newer operation's source is
            // not dropped.
            if (ReferenceEquals(_activeCts, cts))
                _activeCts = null;
        }
        try
        {
            cts.Dispose();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// The reference is copied under the lock and cancelled outside it. The source may be disposed
    /// in between, so that exception is swallowed.
    /// </summary>
    public void CancelActiveOperation()
    {
        CancellationTokenSource? cts;
        lock (_ctsLock)
            cts = _activeCts;

        try
        {
            cts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    public Task<T> Execute<T>(Func<CancellationToken, T> action, Func<Exception, T> onError, ServerCallContext context)
    {
        CancellationTokenSource? cts = null;

        try
        {
            using (_lock.EnterScope())
            {
                // The token is replaced only once the lock is held, so a queued request can't take the running one's.
                var ct = BeginCancellableOperation(context);
                // Capture the source so the finally block can dispose it, even if the action
                // throws.
                lock (_ctsLock) { cts = _activeCts; }
                ct.ThrowIfCancellationRequested();
                // The action runs synchronously while _lock is held. The returned Task is already
                // complete.
                return Task.FromResult(action(ct));
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation, including a client disconnect through the linked token, goes to
            // onError with a fixed message and is not rethrown.
            return Task.FromResult(onError(new OperationCanceledException("Translation was cancelled")));
        }
        catch (Exception ex)
        {
            return Task.FromResult(onError(ex));
        }
        finally
        {
            // cts is still null if nothing was started before the throw, so there is nothing to
            // end.
            if (cts is not null)
                EndCancellableOperation(cts);
        }
    }
}
