using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.UI.Core.EventArgs;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Responses;
using Autodesk.DataExchange.UI.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// Central handler for incoming service requests.
	/// Listens for message events, routes them to registered message handlers,
	/// and sends responses back through the transport layer.
	/// </summary>
	internal class ServiceRequestHandler : IServiceRequestHandler
	{
		private readonly IMainThreadInvoker invoker;
		private readonly ITransportServer transport;
		private readonly ConcurrentDictionary<string, IMessageHandler> handlers;
		private readonly ILogger logger;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="invoker">Used to run code in main thread.</param>
		/// <param name="transport">Transports messages between the native host and connector.</param>
		/// <param name="logger">logger instance.</param>
		internal ServiceRequestHandler(IMainThreadInvoker invoker, ITransportServer transport, ILogger logger)
		{
			this.invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
			this.transport = transport ?? throw new ArgumentNullException(nameof(transport));
			this.logger = logger;

            // Subscribe to transport-level message event
            this.transport.MessageReceived += HandleMessageReceived;
			handlers = new ConcurrentDictionary<string, IMessageHandler>();
		}

		/// <summary>
		/// Fires when a message is received from the connector.
		/// Primarily used for UI monitoring or diagnostics.
		/// </summary>
		public event EventHandler<MessageEventArgs> MessageReceived;
        /// <summary>
        /// Fires when a message has been processed by its handler.
        /// Primarily used for UI monitoring or diagnostics.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageProcessed;

        /// <summary>
        /// Notifies subscribers that an export or import operation has finished.
        /// </summary>
        /// <param name="operationType">The type of operation completed (Export or Import).</param>
        /// <param name="succeeded">
        /// <c>true</c> if the operation completed successfully; otherwise <c>false</c>.
        /// </param>
        public event EventHandler<ExchangeOperationCompletedEventArgs> ExchangeOperationCompleted;

		/// <inheritdoc/>
		public void RaiseExchangeOperationCompleted(Enums.ExchangeOperationType operationType, bool succeeded)
		{
			// Subscribers run synchronously on the caller's thread before this returns.
			ExchangeOperationCompleted?.Invoke(this, new ExchangeOperationCompletedEventArgs(operationType, succeeded));
		}

		public void MarkExchangesAsUpdated(IEnumerable<string> exchangeIds)
		{
			var message = new HostEvents.MarkExchangesAsUpdated(exchangeIds);
			SendMessage(message);
		}

		public void RefreshExchangeList()
		{
			var message = new HostEvents.RefreshExchangeList();
			SendMessage(message);
		}

		public void SetWindowState(Enums.WindowState windowState)
		{
			var message = new HostEvents.SetWindowState(windowState);
			SendMessage(message);
		}

		public void SetDocumentName(string documentName)
		{
			var message = new HostEvents.SetDocumentName(documentName);
			SendMessage(message);
		}

		public void SetExchangeName(string exchangeName)
		{
			var message = new HostEvents.SetExchangeName(exchangeName);
			SendMessage(message);
		}

		/// <summary>
		/// timeoutMs defaults to 5000, i.e. five seconds; link and linkText may stay null.
		/// </summary>
		public void SendNotification(string message, Enums.Severity severity, int timeoutMs = 5000, string link = null, string linkText = null)
		{
			var messageToSend = new HostEvents.SendNotification(message, severity, timeoutMs, link, linkText);
			SendMessage(messageToSend);
		}

		public void RegisterMessageHandler(IMessageHandler handler)
		{
			// TryAdd keeps the first handler for a message type; a later one with the same type is
			// silently ignored.
			handlers.TryAdd(handler.MessageType, handler);
		}

		public void InvalidateCustomForm(string formId)
		{
			var messageToSend = new HostEvents.InvalidateCustomForm(formId);
			SendMessage(messageToSend);
		}

		public void UpdateProgressStep(string stepId, double percentage)
		{
			var messageToSend = new HostEvents.UpdateProgressStep(stepId, percentage);
			SendMessage(messageToSend);
		}

		public void SetApplicationMode(ApplicationMode applicationMode)
		{
			var messageToSend = new HostEvents.SetApplicationMode(applicationMode);
			SendMessage(messageToSend);
		}

		private void SendMessage(IMessage message)
		{
			// The send runs on the thread pool and is not awaited, so callers get no result and
			// two calls may reach the transport in either order.
			Task.Run(() =>
			{
				if (message != null)
				{
					var bundle = new MessageBundle(message);
					transport.SendAsync(bundle);
				}
			});
		}

		private void HandleMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			MessageBundle bundle = null;
			try
			{
				var serializer = new MessageSerializer();
				bundle = serializer.Deserialize(e.Message);
			}
			catch (Exception ex)
			{
				// Bytes that fail to deserialize get a reply with no originating message, since
				// none could be read.
				var exceptionResponse = new ExceptionThrownResponse(ex.Message, null)
				{
					StackTrace = ex.Consolidate()
				};
				SendMessageBundle(new MessageBundle(exceptionResponse));
				return;
			}

			IMessageHandler handler = null;
			// The lookup is an exact, case-sensitive match against the MessageType each handler
			// registered.
			handlers.TryGetValue(bundle.Message.MessageType, out handler);

			if (handler == null)
			{
				string error = "No handler found for message type: " + bundle.Message.MessageType;
				SendErrorResponse(error, bundle.Message);
				return;
			}

			// The handler lookup runs first, so an unknown type is reported as "no handler" even
			// when it is not a request.
			if (bundle.Message is not BaseRequest request)
			{
				var error = $"Message type {bundle.Message.MessageType} does not inherit from BaseRequest";
				SendErrorResponse(error, bundle.Message);
				return;
			}

			// Commands must run sequentially on the main thread,
			// so if we're not available, notify the sender and return.
			if (request.Context == MessageContext.Command)
			{
				// Commands are queued on the main thread only when the check reports it available.
				MainThreadChecker.CheckAvailability(invoker).ContinueWith(task =>
				{
					if (task.IsFaulted)
					{
						// A failed check is only logged; no response goes back for this request.
						logger?.Warning($"Main thread check failed: {task.Exception}");
					}
					else if (task.Result)
					{
						invoker.InvokeAsync(() => HandleMessage(bundle, handler));
					}
					else
					{
						// We're too busy, notify the caller, and return
						var exceptionResponse = new ExceptionThrownResponse("Host is busy", request)
						{
							ExceptionFullName = "Autodesk.DataExchange.Exceptions.HostBusyException"
						};

						SendMessageBundle(new MessageBundle(exceptionResponse));
						return;
					}
				});
			}
			else
			{
				// Non-command messages run on the thread pool and may overlap with each other.
				Task.Run(() => HandleMessage(bundle, handler));
			}
		}

		private async Task<bool> HandleMessage(MessageBundle inBundle, IMessageHandler handler)
		{
			// Raised on whichever thread runs the handler: the main thread for commands, a pool
			// thread otherwise.
			MessageReceived?.Invoke(this, new MessageEventArgs(inBundle.Message));

			MessageBundle outBundle;
			try
			{
				// Any handler exception becomes an ExceptionThrownResponse with the exception
				// type's full name and the original message.
				outBundle = await handler.HandleAsync(inBundle);
			}
			catch (Exception ex)
			{
				logger?.Error(ex);
				outBundle = new MessageBundle(new ExceptionThrownResponse(ex.Message, inBundle.Message)
				{
					StackTrace = ex.Consolidate(),
					ExceptionFullName = ex.GetType().FullName
				});
			}

			MessageProcessed?.Invoke(this, new MessageEventArgs(outBundle.Message));

			return await SendMessageBundle(outBundle);
		}

		private async Task<bool> SendErrorResponse(string errorMessage, IMessage message)
		{
			var response = new ExceptionThrownResponse(errorMessage, message);
			return await SendMessageBundle(new MessageBundle(response));
		}

		private async Task<bool> SendMessageBundle(MessageBundle bundle)
		{
			return await transport.SendAsync(bundle);
		}
	}
}
