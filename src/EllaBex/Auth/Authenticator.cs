using System;

namespace EllaBex.Auth
{
    /// <summary>
    /// Base class of authenticators: a sign-in ends with SetSucceeded or SetError.
    /// </summary>
    public abstract class Authenticator
    {
        /// <summary>
        /// Raised when the sign-in has succeeded.
        /// </summary>
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        /// <summary>
        /// The error of the last failed sign-in, or null.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public AuthAccount Account { get; private set; }

        protected void SetError(string message)
        {
            ErrorMessage = message;
            Account = null;
        }

        protected void SetSucceeded(AuthAccount account)
        {
            ErrorMessage = null;
            Account = account;
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }
    }
}
