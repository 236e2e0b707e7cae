/*
 * Wraps one accepted WebSocket: CreateFromContext upgrades an HTTP request, BeginHandleSocket runs
 * a background loop that joins frames into whole messages and raises MessageReceived for each
 * non-empty one, and SendAsync writes binary messages one at a time. The end of that loop and
 * DisconnectAsync both raise ClientDisconnected, so a handler may receive it more than once for
 * one connection.
 */
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.UI.Core.EventArgs;
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// Represents a work session WebSocket connection.
	/// </summary>
	internal class SocketConnection
	{
		private readonly ILogger logger;
		private WebSocket socket;
		private readonly SemaphoreSlim sendSemaphore = new SemaphoreSlim(1, 1); // Only one send at a time
		/// <summary>
		/// Random per-connection key the transport server uses to add and remove this connection in
		/// its table.
		/// </summary>
		private readonly string connectionId = Guid.NewGuid().ToString();
		internal string ConnectionId { get { return connectionId; } }

		/// <summary>
		/// Signal that a client has disconnected
		/// </summary>
		public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

		public event EventHandler<MessageReceivedEventArgs> MessageReceived;

		/// <summary>
		/// Processes the context receiving the web socket connection request
		/// </summary>
		/// <param name="context">The HTTP context</param>
		/// <param name="logger">A logger interface used to log messages</param>
		/// <returns>Returns a task bearing the SocketConnection instance for the work session connection</returns>
		internal static async Task<SocketConnection> CreateFromContext(HttpListenerContext context, ILogger logger = null)
		{
			try
			{
				// Non-websocket requests and any failure while accepting yield null; the transport
				// server then answers with status 400.
				if (context.Request.IsWebSocketRequest)
				{
					var contextAccepted = await context.AcceptWebSocketAsync(null);
					return new SocketConnection(contextAccepted.WebSocket, logger);
				}
			}
			catch (Exception ex)
			{
				logger?.Warning($"Error creating socket connection: {ex}");
			}
			
			return null;
		}

		private SocketConnection(WebSocket socket, ILogger logger)
		{
			this.socket = socket;
			this.logger = logger;
		}

		internal void BeginHandleSocket()
		{
			// The loop runs on a pool thread so the caller returns at once, and only one receive
			// is pending at a time.
			Task.Run(async () =>
			{
				// Exits when the peer closes, so the state leaves Open, or when DisconnectAsync
				// has cleared the field.
				while (socket != null && socket.State == WebSocketState.Open)
				{
					var data = await ReceiveSingleMessageAsync(socket);

					// Notify message received if we got a message
					if (data != null && data.Length > 0)
					{
						MessageReceived?.Invoke(this, new MessageReceivedEventArgs(data));
					}
				}

				ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs());

			}).ContinueWith(t =>
			{
				if (t.IsFaulted)
				{
					logger?.Warning($"Socket receive loop failed: {t.Exception}");
				}
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		internal async Task DisconnectAsync()
		{
			if (socket != null)
			{
				// A close is sent only while the socket allows one; in CloseReceived it completes
				// a close the peer started.
				if ((socket.State == WebSocketState.Open) ||
				socket.State == WebSocketState.CloseReceived)
				{
					await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closed by server", CancellationToken.None);
				}

				socket?.Dispose();
				// Clearing the field stops the receive loop at its next check and makes later
				// sends return false.
				socket = null;
				ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs());
			}
		}

		internal async Task<bool> SendAsync(byte[] data)
		{
			try
			{
				// A null socket or null or empty data returns false without sending; send errors
				// are logged and also return false.
				if (socket != null && data != null && data.Length > 0)
				{
					ArraySegment<byte> buffer = new ArraySegment<byte>(data);

					// The semaphore is released in finally, so a send that throws does not block
					// the sends queued behind it.
					await sendSemaphore.WaitAsync();
					try
					{
						await socket.SendAsync(buffer, WebSocketMessageType.Binary, true, CancellationToken.None);
					}
					finally
					{
						sendSemaphore.Release();
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				logger?.Warning($"Error sending data: {ex}");
			}

			return false;
		}

		private async Task<byte[]> ReceiveSingleMessageAsync(WebSocket socket)
		{
			try
			{
				using (var stream = new MemoryStream())
				{
					// Each call allocates its own 1MB buffer; longer messages arrive in several
					// receives that are appended to the stream.
					var buffer = new ArraySegment<byte>(new byte[1024 * 1024]); // 1MB receive buffer
					WebSocketReceiveResult result;

					do
					{
						result = await socket.ReceiveAsync(buffer, CancellationToken.None);
						stream.Write(buffer.Array, buffer.Offset, result.Count);
					}
					while (!result.EndOfMessage && result.CloseStatus == null);

					// A close frame yields null rather than partial data, so the loop raises
					// nothing and rechecks the state. Example: a 2.5MB message takes three
					// receives of 1MB, 1MB and 0.5MB before the joined bytes are returned.
					return result.CloseStatus == null ? stream.ToArray() : null;
				}
			}
			catch (Exception ex)
			{
				logger?.Warning($"Error receiving data: {ex}");
				// Errors also return null, which the loop treats like an empty message.
				return null;
			}
		}
	}
}
