/*
 * Reads the OAuth2 access token and the signed-in user's name and id from the AdWebServicesBase
 * singleton, and exposes them through the IAuth members. Each public member passes its call to a
 * private helper. The token is read on the calling thread for GetAuthToken and on a thread-pool
 * task for GetAuthTokenAsync. Errors raised while fetching a token are logged and rethrown.
 */
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.DataExchange;
using Autodesk.DataExchange.Authentication;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using System;
using System.Threading.Tasks;

namespace RevitConnector.Helpers
{
    /// <summary>
    /// Class for Auth (Login/Logout)
    /// </summary>
    internal class Auth : IAuth
    {
        /// <summary>
        /// Taken from AuthOptions and may be null, which is why every log call uses the
        /// null-conditional operator.
        /// </summary>
        public ILogger _logger;

        public Auth(AuthOptions authOptions)
        {
            _logger = authOptions.Logger;
        }

        /// <inheritdoc/>
        public string GetAuthToken(bool isForceRefresh = false)
        {
            // Passes the flag on to GetToken, which reads the token directly and blocks the caller
            // until it returns.
            return GetToken(isForceRefresh);
        }

        /// <inheritdoc/>
        public async Task<string> GetAuthTokenAsync()
        {
            // ConfigureAwait(false) lets the rest of the method run without going back to the
            // captured context, such as the Revit UI thread.
            string accessToken = await GetTokenAsync().ConfigureAwait(false);
            return accessToken;
        }

        /// <inheritdoc/>
        public async Task<UserAccount> GetUserAccountAsync()
        {
            UserAccount user = await GetUserInfoAsync().ConfigureAwait(false);
            return user;
        }

        #region PrivateMethods

        /// <inheritdoc/>
        private Task<string> GetTokenAsync(bool forceRefresh = false)
        {
            Task<string> tokenResponse = null;

            try
            {
                _logger?.Debug("Authentication started.", "GetTokenAsync");

                // Task.Run moves the token call onto the thread pool, and the task is returned
                // unawaited, so the caller's await sees the result or any fault.
                tokenResponse = Task.Run(() =>
                {
                    var adWebService = AdWebServicesBase.GetInstance();
                    return adWebService.GetOAuth2AccessToken();
                });

                _logger?.Debug("Authentication completed.", "GetTokenAsync");
            }
            catch (Exception ex)
            {
                //Logging
                _logger?.Error(ex);

                //Throw
                throw;
            }

            return tokenResponse;
        }


        /// <inheritdoc/>
        private string GetToken(bool isForceRefresh = false)
        {
            string tokenResponse;

            try
            {
                _logger?.Debug("Authentication started.", "GetToken");

                var adWebService = AdWebServicesBase.GetInstance();
                tokenResponse = adWebService.GetOAuth2AccessToken();

                _logger?.Debug("Authentication completed.", "GetToken");
            }
            catch (Exception ex)
            {
                
                _logger?.Error(ex);
        
                // A bare throw keeps the original stack trace after logging.
                throw;
            }

            return tokenResponse;
        }

        /// <inheritdoc/>
        private Task<UserAccount> GetUserInfoAsync()
        {
            var adWebService = AdWebServicesBase.GetInstance();
            // The name is split on single spaces. "Ada Lovelace" gives FirstName "Ada" and
            // LastName "Lovelace", a one-word name leaves LastName empty, and in "A B C" the "C"
            // is dropped.
            var nameSplit = adWebService.GetLoginUserName().Split(' ');
            string firstName = nameSplit[0];
            string lastName = "";
            if (nameSplit.Length > 1)
                lastName = nameSplit[1];
            string userId = adWebService.GetUserId();
            
            // The name and id are read on the calling thread before this point, so the task only
            // builds the UserAccount.
            return Task.Run(() => {
                return new UserAccount { FirstName = firstName, LastName = lastName, UserId = userId };
            });
        }
        #endregion
    }
}
