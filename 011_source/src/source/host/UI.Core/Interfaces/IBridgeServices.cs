using Autodesk.DataExchange.UI.Core.EventArgs;
using Autodesk.DataExchange.UI.Messages;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.UI.Core.Interfaces
{
	/// <summary>
	/// Carries message bundles between the bridge and the UI processes connected to it.
	/// </summary>
	internal interface ITransportServer
	{
		string ConnectionString { get; }

		bool Connected { get; }

		event EventHandler<ClientConnectedEventArgs> ClientConnected;

		event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

		event EventHandler<MessageReceivedEventArgs> MessageReceived;

		Task StartAsync();

		Task StopAsync();

		Task<bool> SendAsync(MessageBundle bundle);

		Task DispatchRequestAsync(BaseRequest request);

		Task<BaseResponse> WaitForResponseAsync(string requestId, int timeoutMs = 8 * 60 * 60 * 1000);
	}

	/// <summary>
	/// Routes the UI's requests to the message handlers and sends the host's events to the UI.
	/// </summary>
	internal interface IServiceRequestHandler
	{
		event EventHandler<MessageEventArgs> MessageReceived;

		event EventHandler<MessageEventArgs> MessageProcessed;

		event EventHandler<ExchangeOperationCompletedEventArgs> ExchangeOperationCompleted;

		void RaiseExchangeOperationCompleted(Enums.ExchangeOperationType operationType, bool succeeded);

		void RegisterMessageHandler(IMessageHandler handler);

		void MarkExchangesAsUpdated(IEnumerable<string> exchangeIds);

		void RefreshExchangeList();

		void SetWindowState(Enums.WindowState windowState);

		void SetDocumentName(string documentName);

		void SetExchangeName(string exchangeName);

		void SendNotification(string message, Enums.Severity severity, int timeoutMs = 5000, string link = null, string linkText = null);

		void InvalidateCustomForm(string formId);

		void UpdateProgressStep(string stepId, double percentage);

		void SetApplicationMode(ApplicationMode applicationMode);
	}

	/// <summary>
	/// Writes the UI's configuration file and starts the UI process.
	/// </summary>
	internal interface IProcessManager
	{
		string ConfigFilePath { get; }

		int ProcessId { get; }

		nint UiWindowHandle { get; set; }

		Task InitializeAsync(ProcessManagerOptions options);

		Task LaunchAsync();
	}

	/// <summary>
	/// The UI process.
	/// </summary>
	internal interface IProcess
	{
		/// <summary>
		/// Gets the process id; 0 while it has not started.
		/// </summary>
		int Id { get; }

		ProcessStartInfo StartInfo { get; set; }

		event EventHandler Exited;

		void EnableRaisingEvents(bool enable);

		bool Start();
	}

	/// <summary>
	/// Looks for newer versions of the exchanges the connector holds.
	/// </summary>
	internal interface IExchangeUpdatesPoller
	{
		event EventHandler<ExchangesModifiedEventArgs> ExchangesModified;

		/// <summary>
		/// Starts looking every <paramref name="frequency"/> minutes (not at all when it is 0 or less).
		/// </summary>
		void StartPolling(double frequency);
	}

	/// <summary>
	/// The services the message handlers are built from.
	/// </summary>
	internal interface IApplicationRegistry
	{
		T GetService<T>() where T : class;

		T GetRequiredService<T>() where T : class;

		bool HasService<T>() where T : class;
	}

	internal interface IHttpClientWrapper
	{
		Task<string> GetAsStringAsync(string url);
	}
}
