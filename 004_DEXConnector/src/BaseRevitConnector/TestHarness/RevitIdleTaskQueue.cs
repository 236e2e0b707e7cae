using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Revit.Async;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using RevitConnector;

namespace BaseRevitConnector.TestHarness
{
    /// <summary>
    /// Global static idle handler that processes queued actions when Revit is idle.
    /// This ensures only one Idling event handler exists globally, regardless of how many
    /// services or SDKBase instances are created across the application lifetime.
    /// Uses RevitTask.RunAsync to maintain Revit thread affinity while allowing
    /// recursive Idling event triggering.
    /// </summary>
    public static class RevitIdleTaskQueue
    {
        /// <summary>
        /// Shared by every caller for the life of the process. The concurrent queue lets any thread
        /// enqueue while the Idling handler dequeues.
        /// </summary>
        private static ConcurrentQueue<Action> _actionQueue = new ConcurrentQueue<Action>();
        private static UIApplication? _uiApplication = null;
        private static bool _isInitialized = false;
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Initializes the idle handler with the UIApplication instance.
        /// Must be called once before any actions can be enqueued.
        /// </summary>
        /// <param name="uiApp">The UIApplication instance to subscribe to Idling events.</param>
        public static void Initialize(UIApplication uiApp)
        {
            // The unlocked check is the fast path. The check is repeated under the lock, so Idling
            // is subscribed only once even with concurrent calls. Later calls, even with a
            // different UIApplication, are ignored.
            if (_isInitialized)
            {
                return;
            }

            lock (_lockObject)
            {
                if (_isInitialized)
                {
                    return;
                }

                _uiApplication = uiApp;
                uiApp.Idling += OnIdling;
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Enqueues an action to be executed when Revit is idle.
        /// </summary>
        /// <param name="action">The action to execute when idle.</param>
        /// <exception cref="ArgumentNullException">Thrown when action is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown if Initialize has not been called.</exception>
        public static void Enqueue(Action action)
        {
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Enqueueing before Initialize throws rather than queuing actions that no handler
            // would run.
            if (!_isInitialized)
            {
                throw new InvalidOperationException(
                    "RevitIdleTaskQueue must be initialized before enqueueing actions. Call Initialize(UIApplication) first.");
            }

            _actionQueue.Enqueue(action);
        }

        /// <summary>
        /// Gets the number of actions currently queued.
        /// </summary>
        public static int QueueCount => _actionQueue.Count;

        /// <summary>
        /// Gets whether the queue has been initialized with a UIApplication.
        /// </summary>
        public static bool IsInitialized => _isInitialized;

        /// <summary>
        /// Waits for the queue to be empty, with a timeout.
        /// </summary>
        /// <param name="timeoutMs">Maximum time to wait in milliseconds (default: 30000ms = 30s)</param>
        /// <returns>True if queue is empty, false if timeout reached</returns>
        public static async System.Threading.Tasks.Task<bool> WaitForIdleAsync(int timeoutMs = 30000)
        {
            // Before Initialize nothing can be queued, so this reports empty at once.
            if (!_isInitialized)
            {
                return true; // No queue initialized, nothing to wait for
            }

            var startTime = DateTime.Now;
            // Polls every 100 ms. The count drops when an action is dequeued, not when it
            // finishes, so true can come back while the last action is still running.
            while (_actionQueue.Count > 0)
            {
                if ((DateTime.Now - startTime).TotalMilliseconds > timeoutMs)
                {
                    return false; // Timeout reached
                }
                await System.Threading.Tasks.Task.Delay(100).ConfigureAwait(false);
            }

            return true; // Queue is empty
        }

        /// <summary>
        /// Handles the Idling event by processing one queued action using RevitTask.RunAsync.
        /// </summary>
        private static void OnIdling(object? sender, IdlingEventArgs e)
        {
            // Runs at most one action per Idling event, and the rest wait for later events.
            if (_actionQueue.TryDequeue(out var action))
            {
                // Use RevitTask.RunAsync to maintain Revit thread affinity and allow recursive Idling
                _ = RevitTask.RunAsync(() =>
                {
                    // The returned task is discarded, so exceptions are logged here rather than
                    // being left unobserved. A failing action does not stop later ones.
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        PluginEntry.Logger?.Error(ex.ToString() + "Error executing queued action in RevitIdleTaskQueue", nameof(OnIdling));
                    }
                });
            }
        }
    }
}
