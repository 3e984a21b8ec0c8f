/*
 * Fetches a page of procedures from the server through the shared REST client, optionally filtered
 * by specialty and keyword. A specialty ID of 0 or an empty keyword leaves that filter out. With 2
 * and "hip" the query is "?specialty_id=2&keyword=hip"; the keyword is URI-escaped.
 */
using System;
using System.Threading.Tasks;
using JaltaTra.DataAccessLayer.DTO;
using TeldeVik.Helpers;
using TeldeVik.RestClient;

namespace JaltaTra.DataAccessLayer
{
    public class ProcedureRepository : SingletonObject<ProcedureRepository>
    {
        public async Task<ProceduresDTO> GetProcedures(int specialtyId, string keyword)
        { 
            string queryString = "";
            if (specialtyId != 0)
            {
                queryString = "?specialty_id=" + specialtyId.ToString();
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                queryString = queryString + (queryString.Length == 0 ? "?" : "&") + "keyword=" + Uri.EscapeDataString(keyword);
            }
            var procedures = await SingletonObject<JalviZaRestClient>.Instance.Get<ProceduresDTO>(JalviZaConstants.RestProceduresPath + queryString);
            return procedures.Data;
        }
    }
}
