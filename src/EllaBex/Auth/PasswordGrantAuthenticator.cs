/*
 * Signs a user in with the OAuth 2.0 password grant and renews tokens with a refresh token,
 * leaving the network exchange to caller-supplied delegates. SignInAsync builds a
 * PasswordGrantRequest from the client id, the secret and the stored credentials, awaits the login
 * delegate, and turns the response into a PasswordGrantAuthAccount. RequestRefreshTokenAsync
 * follows the same path with a RefreshTokenRequest and a delegate passed per call. Both return
 * null after calling SetError when the response is null or carries an error.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Threading;
using TeldeVik;

namespace EllaBex.Auth
{
    /// <summary>
    /// OAuth 2.0 'Password Grant' authentication.
    /// </summary>
    public class PasswordGrantAuthenticator : FormAuthenticator
    {
        public string Username {get;set;}
        public string Password {get;set;}


        private string serviceId;

        private int clientId;
        private string clientSecret;

        /// <summary>
        /// Delegate that performs the sign-in exchange; this class never sends anything itself.
        /// </summary>
        private Func<PasswordGrantRequest, Task<PasswordGrantResponse>> logintask;

        public PasswordGrantAuthenticator (string serviceId, int clientId, string clientSecret,
            Func<PasswordGrantRequest, Task<PasswordGrantResponse>> logintask)
        {
            this.serviceId = serviceId;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.logintask = logintask;
        }


        /// <summary>
        /// Sets the credentials used to sign in.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public void SetCredentials(string username, string password)
        {
            this.Username = username;
            this.Password = password;
        }




        /// <summary>
        /// You can implement an UI for form input as an async method which returns a future AuthAccount.
        /// </summary>
        public override async Task<AuthAccount> SignInAsync(CancellationToken cancellationToken)
        {
            // Credentials are read at call time, so SetCredentials or the properties must be set
            // first; unset values go into the request as null.
            PasswordGrantRequest req = new PasswordGrantRequest(this.clientId, this.clientSecret, this.Username, this.Password);
            PasswordGrantResponse body = await this.logintask(req);

            if (body == null)
            {
                this.SetError("Unknown error");
                return null;
            }

            // Only a non-empty error field marks failure; the message field, which may be null, is
            // what gets passed on.
            if (!string.IsNullOrEmpty(body.Error))
            {
                this.SetError(body.Message);
                return null;
            }

            PasswordGrantAuthAccount account = new PasswordGrantAuthAccount("dliveuser");
            account.TokenType = body.TokenType;
            // The ExpiresInSec setter also stamps ExpiryDateUTC as now plus this value, e.g. 3600
            // gives an expiry one hour after this line runs.
            account.ExpiresInSec = body.ExpiresIn;
            account.AccessToken = body.AccessToken;
            account.RefreshToken = body.RefreshToken;


            this.SetSucceeded(account);
            return account;
        }



        /// <summary>
        /// In OAuth 2.0 'Password Grant', the access token needs to be refreshed when it has expired.
        /// </summary>
        /// <returns>The refreshed account.</returns>
        public async Task<PasswordGrantAuthAccount> RequestRefreshTokenAsync(string refreshToken, Func<RefreshTokenRequest, Task<PasswordGrantResponse>> refreshtask)
        {
            RefreshTokenRequest req = new RefreshTokenRequest(this.clientId, this.clientSecret, refreshToken);

            PasswordGrantResponse body = await refreshtask (req);
            
            if(body == null)
            {
                this.SetError("Unknown error");
                return null;
            }

            if(!string.IsNullOrEmpty(body.Error))
            {
                this.SetError(body.Message);
                return null;
            }

            // Unlike SignInAsync, a successful refresh does not call SetSucceeded; the new account
            // is only returned.
            return new PasswordGrantAuthAccount("dliveuser")
            {
                TokenType = body.TokenType,
                ExpiresInSec = body.ExpiresIn,
                AccessToken = body.AccessToken,
                RefreshToken = body.RefreshToken
            };
        }
    }
}
