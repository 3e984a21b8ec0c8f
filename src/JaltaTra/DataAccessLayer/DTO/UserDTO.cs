/*
 * Response wrapper carrying the current user's details alongside the shared status fields.
 */
using JaltaTra.BusinessLayer.Models;

namespace JaltaTra.DataAccessLayer.DTO
{
    public class UserDTO : BaseDTO
    {
        public User Data { get; set; }
    }
}
