/*
 * Runs an action, a value function or an async function, each returning a task.
 */
using System;
using System.Threading.Tasks;

namespace RevitConnector.RevitAPI.Interfaces;

public interface IRevitTask
{
    Task RunAsync(Action action);
    Task<T> RunAsync<T>(Func<T> function);
    Task<T> RunAsync<T>(Func<Task<T>> function);
}
