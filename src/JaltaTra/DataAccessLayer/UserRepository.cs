/*
 * Fetches the current user from the server's user endpoint through the shared REST client. It
 * returns the unwrapped UserDTO, or null when the client returns no response.
 */
using System.Threading.Tasks;
using JaltaTra.BusinessLayer.Models;
using JaltaTra.DataAccessLayer.DTO;
using TeldeVik.Helpers;
using TeldeVik.RestClient;

namespace JaltaTra.DataAccessLayer
{
    public class UserRepository
    {
        public async Task<UserDTO> GetCurrentUser()
        {
            var response = await SingletonObject<JalviZaRestClient>.Instance.Get<UserDTO>(JalviZaConstants.RestUserPath);
            if (response != null)
            {
                return response.Data;
            }
            return null;
        }
    }
}
