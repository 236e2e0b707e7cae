using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.EventArgs;
using System;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.UI.Core.Interfaces
{
	/// <summary>
	/// The connector's side of the connector UI: starts the UI process, serves it over a local WebSocket and
	/// tells it what happens in the host.
	/// </summary>
	public interface IInteropBridge
	{
		/// <summary>
		/// Raised when a message from the UI has been received or processed.
		/// </summary>
		event EventHandler<MessageStateChangedEventArgs> MessageStateChanged;

		/// <summary>
		/// Raised when the WebSocket server has started (its connection string included).
		/// </summary>
		event EventHandler<ServerStateChangedEventArgs> ServerStateChanged;

		/// <summary>
		/// Raised when the UI connects or disconnects.
		/// </summary>
		event EventHandler<ClientStateChangedEventArgs> ClientStateChanged;

		/// <summary>
		/// Raised when the UI reports that an exchange operation has finished.
		/// </summary>
		event EventHandler<ExchangeOperationCompletedEventArgs> ExchangeOperationCompleted;

		/// <summary>
		/// Gets a value indicating whether <see cref="InitializeAsync"/> has run.
		/// </summary>
		bool Initialized { get; }

		/// <summary>
		/// Gets a value indicating whether a UI is connected.
		/// </summary>
		bool ClientConnected { get; }

		/// <summary>
		/// Gets the invoker that runs code on the host's main thread.
		/// </summary>
		IMainThreadInvoker Invoker { get; }

		/// <summary>
		/// Gets the window handle the UI reported for its window.
		/// </summary>
		nint UiWindowHandle { get; }

		/// <summary>
		/// Starts the WebSocket server, registers the message handlers and writes the UI's configuration file.
		/// </summary>
		Task InitializeAsync();

		/// <summary>
		/// Starts the UI process (unless it runs) and the exchange updates poller.
		/// </summary>
		Task LaunchConnectorUiAsync();

		/// <summary>
		/// Tells the UI to close and stops the WebSocket server.
		/// </summary>
		Task DestroyAsync();

		void SetWindowState(WindowState windowState);

		void RefreshExchangeList();

		void SetDocumentName(string documentName);

		void SetExchangeName(string exchangeName);

		void SendNotification(string message, Severity severity, int timeoutMs = 5000, string link = null, string linkText = null);

		void InvalidateCustomForm(string formId);

		void UpdateProgressStep(string stepId, double percentage);

		void SetApplicationMode(ApplicationMode applicationMode);
	}
}
