/*
 * Brackets work on an exchange inside a fulfillment. When the given ID is null or blank, the
 * constructor starts a fulfillment through the API client, and Dispose later finishes it, or
 * discards it when Discard is true. A supplied ID is only carried along and is neither finished
 * nor discarded, so whoever owns it must end it. Use the class in a using block so that Dispose
 * runs on every path.
 */
using Autodesk.GeometryUtilities.DX;
using Autodesk.GeometryUtilities.SDK;
using System;
using Autodesk.GeometryUtilities.Internal;


namespace Autodesk.GeometryUtilities.Internal
{
    internal class Fulfillment : IDisposable
    {
        private readonly DataExchangeApiClient dataExchangeApi;

        private readonly bool createdHere = false;

        public IExchangeInfo Exchange { get; }

        public string Id { get; }

        public bool Discard { get; set; }

        public Fulfillment(DataExchangeApiClient dataExchangeApi, IExchangeInfo exchange, string fulfillmentId)
        {
            this.dataExchangeApi = dataExchangeApi;
            this.Exchange = exchange;
            this.Id = fulfillmentId;
            if (string.IsNullOrWhiteSpace(fulfillmentId))
            {
                this.Id = dataExchangeApi.StartFulfillment(this.Exchange.Collection, this.Exchange.Id);
                createdHere = true;
            }
        }

        public void Dispose()
        {
            if (createdHere)
            {
                if (Discard)
                {
                    dataExchangeApi.DiscardFulfillment(this.Exchange.Collection, this.Exchange.Id, this.Id);
                }
                else
                {
                    dataExchangeApi.FinishFulfillment(this.Exchange.Collection, this.Exchange.Id, this.Id);
                }
            }
        }
    }
}
