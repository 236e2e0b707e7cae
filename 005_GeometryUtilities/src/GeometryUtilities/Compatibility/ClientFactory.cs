namespace Autodesk.GeometryUtilities.DX
{
    using System;

    /// <summary>
    /// Static factory for instances of client API.
    /// </summary>
    public static class ClientFactory
    {
        public static IExchangeClient CreateExchangeClient(string collectionId, string exchangeIdentifier, string accessToken)
        {
            try
            {
                return new Internal.ExchangeClient(collectionId, exchangeIdentifier, accessToken);
            }
            catch (GeneralException)
            {
                // GeneralException and its subclasses pass through with their type intact; any
                // other exception from the constructor is wrapped in InternalException below.
                throw;
            }
            // Mask out all other exceptions as InternalException
            catch (Exception ex)
            {
                throw new InternalException("Internal error.", ex);
            }
        }
    }
}
