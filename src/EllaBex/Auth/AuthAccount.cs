using System.Collections.Generic;
using System.Text;
using System.Linq;
using System;
using Newtonsoft.Json;
using System.Collections;
using TeldeVik;
using System.Threading.Tasks;

namespace EllaBex.Auth
{
    public class AuthAccount
    {
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public virtual string Username { get; set; }


        /// <summary>
        /// Arbitrary string -> string store.
        /// </summary>
        /// <value>The properties.</value>
        public virtual Dictionary<string, string> Properties { get; private set; }


        public AuthAccount()
            : this("", null)
        {
        }


        public AuthAccount(string username)
            : this(username, null)
        {
        }


        public AuthAccount(string username, IDictionary<string, string> properties)
        {
            this.Username = username;
            this.Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }


        /// <summary>
        /// Serialize to a string.
        /// </summary>
        /// <returns>The serialized account.</returns>
        public string Serialize()
        {
            StringBuilder result = new StringBuilder();

            result.Append("__username__=");
            result.Append(Uri.EscapeDataString(this.Username));

            foreach(KeyValuePair<string,string> kv in Properties)
            {
                result.Append("&");
                result.Append(Uri.EscapeDataString(kv.Key));
                result.Append("=");
                result.Append(Uri.EscapeDataString(kv.Value));
            }

            return result.ToString();
        }


        public static AuthAccount Deserialize(string serializedString)
        {
            AuthAccount result = new AuthAccount();

            string[] pairs = serializedString.Split('&');
            foreach(string pair in pairs)
            {
                string[] kv = pair.Split(new char[] { '=' });
                string k = Uri.UnescapeDataString(kv[0]);
                string v = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";

                if(k == "__username__")
                {
                    result.Username = v;
                }
                else {
                    result.Properties[k] = v;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// EventArgs of an authenticator's completed event.
    /// </summary>
    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="AuthenticatorCompletedEventArgs"/> is authenticated.
        /// </summary>
        /// <value><c>true</c> if is authenticated; otherwise, <c>false</c>.</value>
        public bool IsAuthenticated { get { return this.Account != null; } }
        /// <summary>
        /// Gets the account.
        /// </summary>
        public AuthAccount Account { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="account">Account.</param>
        public AuthenticatorCompletedEventArgs(AuthAccount account)
        {
            this.Account = account;
        }
    }


    /// <summary>
    /// This event-based class represents an authenticator requiring to input a user-id and a password on a form.
    /// </summary>
    public abstract class FormAuthenticator : Authenticator
    {
        /// <summary>
        /// You can implement an UI for form input as an async method which returns a future AuthAccount.
        /// </summary>
        public abstract Task<AuthAccount> SignInAsync(System.Threading.CancellationToken cancellationToken);
    }

}
