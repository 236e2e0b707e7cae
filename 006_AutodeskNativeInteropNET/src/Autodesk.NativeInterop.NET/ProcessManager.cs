/*
 * Tracks child processes by Id in a thread-safe dictionary so they can be killed one at a time or
 * all at once. Add registers a process and hooks its Exited event to drop it again, and Cancel
 * kills, waits and removes. HasExited prunes entries for processes that are already gone.
 */
using System.Collections.Concurrent;
using System.Diagnostics;


namespace Autodesk.NativeInterop
{
    public static class ProcessManager
    {
        private static readonly ConcurrentDictionary<int, Process> runningProcesses = new();

        public static void Add(Process? process)
        {
            if (process == null) return;
            // TryAdd fails for an Id already present, and in that case no second Exited handler is
            // attached.
            if (runningProcesses.TryAdd(process.Id, process))
            {
                process.EnableRaisingEvents = true;
                int processId = process.Id;
                process.Exited += (sender, args) => Remove(processId);
            }
        }

        public static void Remove(int id)
        {
            _ = runningProcesses.TryRemove(id, out _);
        }

        public static void CancelAll()
        {
            // Values is a snapshot, so Cancel removing entries during the loop does not disturb
            // it.
            foreach (var process in runningProcesses.Values)
            {
                Cancel(process);
            }
        }
        public static void Cancel(Process? process, int timeout = 5000)
        {
            if (process == null || HasExited(process))
            {
                return;
            }

            int processId = process.Id;

            try
            {
                process.Kill();

                // Kill only requests termination; waiting up to timeout milliseconds (5000 by
                // default) confirms the exit before the entry is removed.
                if (!process.WaitForExit(timeout))
                {
                    throw new TimeoutException($"Process {processId} did not exit within {timeout}ms.");
                }

                Remove(processId);
            }
            catch (InvalidOperationException)
            {
                Remove(processId); //already exited
            }
            catch (TimeoutException)
            {
                Remove(processId);
                throw;
            }
            catch (Exception ex)
            {
                Remove(processId);
                throw new GeneralException($"Failed to cancel process {processId}.", ex);
            }
        }

        // A process that is gone or disposed counts as exited, and leaves the list.
        private static bool HasExited(Process process)
        {
            try
            {
                if (!process.HasExited) return false;
            }
            catch (InvalidOperationException)
            {
            }
            // Entries are matched by the Process reference, so the process's Id property is never
            // read here.
            foreach (var entry in runningProcesses.Where(entry => entry.Value == process))
            {
                Remove(entry.Key);
            }
            return true;
        }
    }
}
