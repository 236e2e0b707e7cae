/*
 * Keeps one service instance per type in a dictionary keyed by the type argument. AddSingleton
 * fills it until BuildServiceProvider marks it built, and adding after that throws; lookups work
 * at any time.
 */
using Autodesk.DataExchange.UI.Core.Interfaces;
using System;
using System.Collections.Generic;

namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// Holds one instance per service type; filled by the bridge before the message handlers are built from it.
	/// </summary>
	internal class ApplicationRegistry : IApplicationRegistry
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
		private bool built;

		internal void AddSingleton<T>(T instance) where T : class
		{
			if (built)
			{
				throw new InvalidOperationException("The registry is already built");
			}

			// Registering the same type twice keeps the later instance. The key is T, not the
			// instance's runtime type, so an instance added as an interface is found only through
			// that interface.
			services[typeof(T)] = instance;
		}

		internal void BuildServiceProvider()
		{
			built = true;
		}

		public T GetService<T>() where T : class
		{
			return services.TryGetValue(typeof(T), out var service) ? service as T : null;
		}

		public T GetRequiredService<T>() where T : class
		{
			return GetService<T>() ?? throw new InvalidOperationException($"No service of type {typeof(T).Name} is registered");
		}

		public bool HasService<T>() where T : class
		{
			return GetService<T>() != null;
		}
	}
}
