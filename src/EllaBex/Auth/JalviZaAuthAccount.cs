namespace EllaBex.Auth.BusinessLayer
{
    /// <summary>
    /// The signed-in account with the user's e-mail, kept for the next start.
    /// </summary>
    public class JalviZaAuthAccount : PasswordGrantAuthAccount
    {
        public string UserEmail
        {
            get { return Properties.TryGetValue("user_email", out string email) ? email : null; }
            set { Properties["user_email"] = value; }
        }
    }
}
