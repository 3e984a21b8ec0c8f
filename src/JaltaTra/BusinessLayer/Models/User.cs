/*
 * Plain holder for a user's name, phone, email and company, with no storage or JSON mapping
 * attributes.
 */
namespace JaltaTra.BusinessLayer.Models
{
    public class User
    {
        #region Constructors
        public User()
        { }
        #endregion
        #region Attributes
        public string Name { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string Company { get; set; }
        #endregion
    }
}
