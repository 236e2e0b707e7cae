using System.Collections.Concurrent;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.TestHarness
{
    /// <summary>
    /// What a test harness does in place of the user.
    /// </summary>
    public interface IConnectorAPI
    {
        /// <summary>
        /// Gets the answer the harness gave for a dialog of the connector; null when it gave none (the dialog shows).
        /// </summary>
        T GetSuppressUIArgs<T>() where T : SuppressUIArgs;

        void AddSuppressUIArgs(SuppressUIArgs args);

        Task<ExchangeItem> CreateExchangeAsync(string name, string folderId, string projectId, string hubId);

        Task<ExchangeItem> UpdateExchangeAsync(string name);

        Task<ExchangeItem> LoadExchangeAsync(DataExchangeIdentifier identifier);
    }

    /// <summary>
    /// Drives the connector as its UI does: each operation is a request dispatched through the bridge's transport
    /// (after <see cref="IInteropBridge.InitializeAsync"/>) and answered by the same handler; a failed one throws
    /// <see cref="ExchangeOperationException"/> with the handler's message.
    /// </summary>
    public class ConnectorAPI : IConnectorAPI
    {
        private readonly IInteropBridge bridge;
        private readonly ConcurrentDictionary<Type, SuppressUIArgs> suppressUIArgs = new ConcurrentDictionary<Type, SuppressUIArgs>();

        public ConnectorAPI(IInteropBridge bridge)
        {
            this.bridge = bridge ?? throw new ArgumentNullException(nameof(bridge));
        }

        public T GetSuppressUIArgs<T>() where T : SuppressUIArgs
        {
            return suppressUIArgs.TryGetValue(typeof(T), out var args) ? (T)args : null;
        }

        public void AddSuppressUIArgs(SuppressUIArgs args)
        {
            suppressUIArgs[args.GetType()] = args;
        }

        /// <summary>
        /// Creates an exchange as the UI does: its create panel first shows the connector's advanced create form (which
        /// the connector reads when it validates the creation), then it asks for the exchange.
        /// </summary>
        public async Task<ExchangeItem> CreateExchangeAsync(string name, string folderId, string projectId, string hubId)
        {
            await SendAsync<GetCustomFormResponse>(new GetCustomFormRequest { FormId = CustomForm.Enums.CustomFormId.AdvancedCreateOptions });
            var response = await SendAsync<CreateExchangeResponse>(new CreateExchangeRequest
            {
                Params = new CreateExchangeParams { ExchangeName = name, FolderId = folderId, ProjectId = projectId, HubId = hubId }
            });
            return ToExchangeItem(response.Exchange);
        }

        /// <summary>
        /// Updates the exchange of that name among those the connector holds.
        /// </summary>
        public async Task<ExchangeItem> UpdateExchangeAsync(string name)
        {
            var exchange = Registry.GetRequiredService<IExchange>().GetCachedExchanges()?.FirstOrDefault(e => e.ExchangeTitle == name)
                ?? throw new NotFoundException($"The connector holds no exchange named {name}");
            var response = await SendAsync<UpdateExchangeResponse>(new UpdateExchangeRequest { Params = exchange });
            return ToExchangeItem(response.Exchange);
        }

        public async Task<ExchangeItem> LoadExchangeAsync(DataExchangeIdentifier identifier)
        {
            var response = await SendAsync<LoadExchangeResponse>(new LoadExchangeRequest { Identifier = identifier });
            return ToExchangeItem(response.Exchange);
        }

        private IApplicationRegistry Registry =>
            (bridge as InteropBridge)?.GetApplicationRegistry() ?? throw new InvalidOperationException("The bridge is not initialized");

        private async Task<T> SendAsync<T>(BaseRequest request) where T : BaseResponse
        {
            var transport = Registry.GetRequiredService<ITransportServer>();
            await transport.DispatchRequestAsync(request);

            return await transport.WaitForResponseAsync(request.MessageId) switch
            {
                T response => response,
                ExceptionThrownResponse error => throw new ExchangeOperationException(error.Message),
                _ => throw new TimeoutException($"{request.MessageType} got no answer")
            };
        }

        private static ExchangeItem ToExchangeItem(Autodesk.DataExchange.Core.Models.DataExchange exchange)
        {
            var item = new ExchangeItem();
            item.FromDataExchange(exchange);
            return item;
        }
    }
}
