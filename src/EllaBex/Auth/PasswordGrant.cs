using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace EllaBex.Auth
{
    public class PasswordGrantRequest
    {
        /// <summary>
        /// Gets the grant type ("password").
        /// </summary>
        /// <value>The grant type.</value>
        [JsonProperty("grant_type")]
        public string GrantType { get; private set; }


        /// <summary>
        /// Gets the client identifier.
        /// </summary>
        /// <value>The client identifier.</value>
        [JsonProperty("client_id")]
        public int ClientId { get; private set; }


        /// <summary>
        /// Gets the client secret.
        /// </summary>
        /// <value>The client secret.</value>
        [JsonProperty("client_secret")]
        public string ClientSecret { get; private set; }


        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <value>The username.</value>
        [JsonProperty("username")]
        public string Username { get; private set; }


        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        [JsonProperty("password")]
        public string Password { get; private set; }

        public PasswordGrantRequest(int clientId, string clientSecret, string username, string password)
        {
            this.GrantType = "password";
            this.ClientId = clientId;
            this.ClientSecret = clientSecret;
            this.Username = username;
            this.Password = password;
        }
    }

    public class PasswordGrantResponse
    {
        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <value>The error.</value>
        [JsonProperty("error")]
        public string Error { get; private set; }


        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        [JsonProperty("message")]
        public string Message { get; private set; }



        /// <summary>
        /// Gets the type of the token.
        /// </summary>
        /// <value>The type of the token.</value>
        [JsonProperty("token_type")]
        public string TokenType { get; private set; }


        /// <summary>
        /// Gets the expires in sec.
        /// </summary>
        /// <value>The expires in sec.</value>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; private set; }


        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <value>The access token.</value>
        [JsonProperty("access_token")]
        public string AccessToken { get; private set; }


        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        /// <value>The refresh token.</value>
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; private set; }
    }

    public class RefreshTokenRequest
    {
        /// <summary>
        /// Gets the grant type ("refresh_token").
        /// </summary>
        /// <value>The grant type.</value>
        [JsonProperty("grant_type")]
        public string GrantType { get; private set; }


        /// <summary>
        /// Gets the client identifier.
        /// </summary>
        /// <value>The client identifier.</value>
        [JsonProperty("client_id")]
        public int ClientId { get; private set; }


        /// <summary>
        /// Gets the client secret.
        /// </summary>
        /// <value>The client secret.</value>
        [JsonProperty("client_secret")]
        public string ClientSecret { get; private set; }


        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        /// <value>The refresh token.</value>
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; private set; }

        public RefreshTokenRequest(int clientId, string clientSecret, string refreshToken)
        {
            this.GrantType = "refresh_token";
            this.ClientId = clientId;
            this.ClientSecret = clientSecret;
            this.RefreshToken = refreshToken;
        }
    }
}
