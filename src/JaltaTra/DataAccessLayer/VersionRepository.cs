/*
 * Asks the server for a version check through the shared REST client. It returns the DTO carrying
 * the validity flag and message, or null when no response arrives.
 */
using System.Threading.Tasks;
using JaltaTra.DataAccessLayer.DTO;
using TeldeVik.Helpers;
using TeldeVik.RestClient;

namespace JaltaTra.DataAccessLayer
{
    public class VersionRepository
    {
        public async Task<VersionDTO> GetVersionCheck()
        {
            var response = await SingletonObject<JalviZaRestClient>.Instance.Get<VersionDTO>(JalviZaConstants.RestVersionPath);
            if (response != null)
            {
                return response.Data;
            }
            return null;
        }
    }
}
