using EllaBex.Auth;
using System;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json;
using TeldeVik;

namespace EllaBex.Auth
{
    /// <summary>
    /// OAuth 2.0 'Password Grant' Access Token account.
    /// </summary>
    public class PasswordGrantAuthAccount : AuthAccount
    {
        /// <summary>
        /// Gets or sets the type of the token.
        /// </summary>
        /// <value>The type of the token.</value>
        public string TokenType { get { return Properties["token_type"]; } set { Properties["token_type"] = value; } }


        /// <summary>
        /// Gets or sets the expires in sec.
        /// </summary>
        /// <value>The expires in sec.</value>
        public int ExpiresInSec {
            get { return int.Parse(Properties["expires_in"]); }
            set { Properties["expires_in"] = value.ToString(); this.ExpiryDateUTC = DateTime.UtcNow.AddSeconds(this.ExpiresInSec); }
        }

        /// <summary>
        /// Gets the expiry date in UTC.
        /// </summary>
        /// <value>The expiry date in UTC.</value>
        public DateTime ExpiryDateUTC
        {
            get { return DateTime.Parse(Properties["expiry_date_utc"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
            private set { Properties["expiry_date_utc"] = value.ToString("O"); }
        }


        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        /// <value>The access token.</value>
        public string AccessToken { get { return Properties["access_token"]; } set { Properties["access_token"] = value; } }


        /// <summary>
        /// Gets or sets the refresh token.
        /// </summary>
        /// <value>The refresh token.</value>
        public string RefreshToken { get { return Properties["refresh_token"]; } set { Properties["refresh_token"] = value; } }




        public PasswordGrantAuthAccount() : base()
        { }


        public PasswordGrantAuthAccount(string username): base(username)
        { }


        public PasswordGrantAuthAccount(AuthAccount account) : base()
        {
            this.TokenType = account.Properties["token_type"];
            this.ExpiresInSec = int.Parse(account.Properties["expires_in"]);
            this.Properties["expiry_date_utc"] = account.Properties["expiry_date_utc"];
            this.AccessToken = account.Properties["access_token"];
            this.RefreshToken = account.Properties["refresh_token"];
        }


        public bool HasAccessToken()
        {
            return !string.IsNullOrEmpty(this.AccessToken);
        }

        public bool IsAccessTokenValid(int refreshMinutes)
        {
            if(!HasAccessToken())
            {
                return false;
            }

            var utcNow = DateTime.UtcNow;
            return ((this.ExpiryDateUTC - utcNow).TotalMinutes >= refreshMinutes);
        }
    }
}
