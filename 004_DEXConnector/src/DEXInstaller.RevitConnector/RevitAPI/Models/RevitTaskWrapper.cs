/*
 * Lets callers queue work onto Revit's API context through the Revit.Async library. It exposes the
 * library's RunAsync overloads for actions, value-returning functions and asynchronous functions.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Revit.Async;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.RevitAPI.Models
{
    public class RevitTaskWrapper : IRevitTask
    {
        /// <summary>
        /// RevitTask is used only through static calls, so the initialization here applies to those
        /// calls in general, not just to this instance.
        /// </summary>
        public RevitTaskWrapper(UIApplication uiApp)
        {
            RevitTask.Initialize(uiApp);
        }

        public Task RunAsync(Action action)
        {
            return RevitTask.RunAsync(action);
        }

        public Task<T> RunAsync<T>(Func<T> function)
        {
            return RevitTask.RunAsync(function);
        }

        public Task<T> RunAsync<T>(Func<Task<T>> function)
        {
            return RevitTask.RunAsync(function);
        }
    }
} 
