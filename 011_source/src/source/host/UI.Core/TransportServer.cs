using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core.EventArgs;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// Provides transport for the native host UI through a websocket.
	/// </summary>
	internal class TransportServer : ITransportServer, IDisposable
	{
		private string connectionString = string.Empty;
		private readonly ConcurrentDictionary<string, SocketConnection> connections;
		private readonly MessageSerializer messageSerializer = new MessageSerializer();
		private readonly ILogger logger;
		/// <summary>
		/// Created by the first DispatchRequestAsync; until then it is null and no response is
		/// intercepted.
		/// </summary>
		private ConcurrentDictionary<string, BaseResponse> requestResponseMap;
		private HttpListener server;
		private CancellationTokenSource cancellationTokenSource;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="logger">logger instance.</param>
		internal TransportServer(ILogger logger = null)
		{
			connections = new ConcurrentDictionary<string, SocketConnection>();
			this.logger = logger;
		}

		/// <summary>
		/// Gets transport server connection string.
		/// </summary>
		public string ConnectionString { get { return connectionString; } }

		/// <summary>
		/// gets a value indicating whether a client has connected.
		/// </summary>
		public bool Connected { get { return connections.Count > 0; } }

		/// <summary>
		/// Triggerred when a client has connected.
		/// </summary>
		public event EventHandler<ClientConnectedEventArgs> ClientConnected;

		/// <summary>
		/// Triggerred when a client has disconnected.
		/// </summary>
		public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

		/// <summary>
		/// Triggerred when a new message has been received.
		/// </summary>
		public event EventHandler<MessageReceivedEventArgs> MessageReceived;

		/// <summary>
		/// Starts the transport server.
		/// </summary>
		/// <returns>Task for asynchronous operation.</returns>
		public async Task StartAsync()
		{
			var port = await GetAvailablePort();
			var requestGuid = Guid.NewGuid();

			connectionString = $"http://localhost:{port}/{requestGuid}/";

			if (port == -1)
			{
				throw new PortInUseException($"No available port found for WebSocket");
			}

			server = new HttpListener();
			server.Prefixes.Add(connectionString);
			server.Start();
			cancellationTokenSource = new CancellationTokenSource();
			var token = cancellationTokenSource.Token;
			Task.Run(async () =>
			{
				// GetContextAsync ignores the token; the loop ends when StopAsync stops the
				// listener and the pending call throws HttpListenerException.
				while (!token.IsCancellationRequested)
				{
					try
					{
						var context = await server.GetContextAsync();
						var connection = await SocketConnection.CreateFromContext(context, logger);
						if (connection != null)
						{
							connection.ClientDisconnected += HandleClientDisconnected;
							connection.MessageReceived += HandleMessageReceived;
							// Handlers are attached before BeginHandleSocket so no message or
							// disconnect is missed.
							connections.TryAdd(connection.ConnectionId, connection);
							ClientConnected?.Invoke(this, new ClientConnectedEventArgs());
							connection.BeginHandleSocket();
						}
						else
						{
							// A non-WebSocket request or a failed upgrade gets 400, and the
							// listener keeps accepting.
							context.Response.StatusCode = 400;
							context.Response.Close();
						}
					}
					catch (OperationCanceledException)
					{
						break;
					}
					catch (HttpListenerException)
					{
						break;
					}
				}
			}, token);
		}

		/// <summary>
		/// Stops the transport server.
		/// </summary>
		/// <returns>Task for asynchronous operation</returns>
		public async Task StopAsync()
		{
			if (cancellationTokenSource != null)
			{
				// Cancelling first stops the accept loop from taking new clients after its current
				// wait.
				cancellationTokenSource.Cancel();
				cancellationTokenSource.Dispose();
				cancellationTokenSource = null;
			}

			foreach (var connection in connections.Values)
			{
				// Each DisconnectAsync raises ClientDisconnected, whose handler removes the entry
				// during this loop; ConcurrentDictionary allows that.
				await connection.DisconnectAsync();
			}

			connections.Clear();

			if (server != null)
			{
				server.Stop();
				server.Close();

				server = null;
			}
		}

		/// <summary>
		/// Sends a message to all connected clients.
		/// </summary>
		/// <param name="bundle">Message to be set to the client.</param>
		/// <returns>Task for asynchronous operation</returns>
		public async Task<bool> SendAsync(MessageBundle bundle)
		{
			if (bundle == null)
			{
				return false;
			}

			// A response to a pending DispatchRequestAsync is stored for WaitForResponseAsync
			// instead of being sent to clients.
			if (TryHandleResponse(bundle?.Message as BaseResponse))
			{
				return true;
			}

			// Serialize message to binary
			byte[] message = messageSerializer.Serialize(bundle);

			List<Task<bool>> sendTasks = new List<Task<bool>>();
			foreach (var connection in connections.Values)
			{
				sendTasks.Add(connection.SendAsync(message));
			}

			// With no clients connected nothing is sent, and true is still returned; failures of
			// single connections are only logged inside SocketConnection.
			await Task.WhenAll(sendTasks);

			return true;
		}

		/// <summary>
		/// Dispatch request to client.
		/// </summary>
		/// <param name="request">Request to be sent to client.</param>
		/// <returns>Task for asynchronous operation.</returns>
		public async Task DispatchRequestAsync(BaseRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			if (requestResponseMap == null)
			{
				// CompareExchange makes concurrent first calls agree on one dictionary; the losing
				// instance is discarded.
				Interlocked.CompareExchange(ref requestResponseMap, new ConcurrentDictionary<string, BaseResponse>(), null);
			}

			request.MessageId = Guid.NewGuid().ToString();
			request.MessageType = request.GetType().Name;
			// A null value marks the request as pending; TryHandleResponse fills only entries that
			// are still null.
			requestResponseMap.TryAdd(request.MessageId, null);

			await Task.Run(() =>
			{
				var bundle = new MessageBundle(request);

				var messageAsByte = messageSerializer.Serialize(bundle);

				// The request is looped back through MessageReceived as if a client had sent it,
				// so it goes through the same handler path.
				MessageReceived?.Invoke(this, new MessageReceivedEventArgs(messageAsByte));
			});
		}

		/// <summary>
		/// Waits for response from client.
		/// </summary>
		/// <param name="requestId">Request message id.</param>
		/// <param name="timeoutMs">Wait timeout value in millisecond.</param>
		/// <returns>Response task.</returns>
		public async Task<BaseResponse> WaitForResponseAsync(string requestId, int timeoutMs = 8 * 60 * 60 * 1000)
		{
			if (string.IsNullOrEmpty(requestId))
			{
				throw new ArgumentException("Request ID must not be null or empty.", nameof(requestId));
			}

			// The default of 8 * 60 * 60 * 1000 = 28,800,000 ms is eight hours.
			var timeout = TimeSpan.FromMilliseconds(timeoutMs);
			var startTime = DateTime.UtcNow;

			while ((DateTime.UtcNow - startTime) < timeout)
			{
				if (requestResponseMap.TryGetValue(requestId, out var response))
				{
					// TryRemove ensures atomic removal.
					// If multiple threads ended up here at the same time, they would pass the test above.
					// The following code ensures that the first to execute will do the work.
					// The other threads will merely return null instead.
					if (response != null && requestResponseMap.TryRemove(requestId, out response))
					{
						return response;
					}
				}
				// Polling every 500 ms means a response can be picked up up to half a second late.
				await Task.Delay(500); // Avoid busy waiting
			}

			// Cleanup and return null on timeout
			requestResponseMap.TryRemove(requestId, out var _);
			return null;
		}

		/// <summary>
		/// Dispose the transport server.
		/// </summary>
		public void Dispose()
		{
			// Blocks the caller until StopAsync finishes; running it on the pool keeps it off the
			// caller's synchronization context.
			Task.Run(async () => await StopAsync()).Wait();
		}

		private static Task<int> GetAvailablePort()
		{
			const int startPort = 16888;
			const int endPort = 18888;

			// Scans 16888 to 18887, with endPort exclusive: 2000 ports, and the first free one
			// wins.
			for (var port = startPort; port < endPort; port++)
			{
				if (IsPortAvailable(port))
				{
					return Task.FromResult(port);
				}
			}

			return Task.FromResult(-1);
		}

		private static bool IsPortAvailable(int port)
		{
			using (var socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
			{
				try
				{
					// Probes IPv4 loopback only; the socket is closed on return, which frees the
					// port for HttpListener.
					socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
					return true;
				}
				catch (SocketException)
				{
					return false;
				}
			}
		}

		private void HandleClientDisconnected(object sender, EventArgs.ClientDisconnectedEventArgs e)
		{
			var connection = sender as SocketConnection;
			if (connection != null)
			{
				connection.ClientDisconnected -= HandleClientDisconnected;
				connection.MessageReceived -= HandleMessageReceived;

				connections.TryRemove(connection.ConnectionId, out _);
				ClientDisconnected?.Invoke(this, e);
			}
		}

		private void HandleMessageReceived(object sender, EventArgs.MessageReceivedEventArgs e)
		{
			MessageReceived?.Invoke(this, e);
		}

		private bool TryHandleResponse(BaseResponse response)
		{
			if (response == null || requestResponseMap == null)
			{
				return false;
			}
			// TryUpdate succeeds only for an id still pending with a null value; an unknown id or
			// a second response returns false, and the message is then sent to clients.
			return requestResponseMap.TryUpdate(response.MessageId, response, null);
		}
	}
}
