/*
 * Reads procedure cases from the server and reports download start and finish, all through the
 * shared REST client singleton. Each method unwraps the response's Data; the single-case and
 * download methods return null when no response arrives. Starting and finishing a download both
 * post the case ID as the body. The finish call also puts a token into the path.
 */
using System;
using System.Threading.Tasks;
using JaltaTra.BusinessLayer.Models;
using JaltaTra.DataAccessLayer.DTO;
using TeldeVik.Helpers;
using TeldeVik.RestClient;

namespace JaltaTra.DataAccessLayer
{
    public class ProcedureCaseRepository : SingletonObject<ProcedureCaseRepository>
    {
        public async Task<ProcedureCasesDTO> GetProcedureCases(int procedureId, string keyword)
        {
            // A procedureId of 0 or an empty keyword leaves that filter out. Given 5 and "knee
            // pain", the query is "?procedure_id=5&keyword=knee%20pain".
            string queryString = "";
            if (procedureId != 0)
            {
                queryString = "?procedure_id=" + procedureId.ToString();
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                queryString = queryString + (queryString.Length == 0 ? "?" : "&") + "keyword=" + Uri.EscapeDataString(keyword);
            }
            var procedureCases = await SingletonObject<JalviZaRestClient>.Instance.Get<ProcedureCasesDTO>(JalviZaConstants.RestProcedureCasesPath + queryString);
            return procedureCases.Data;
        }

        public async Task<ProcedureCaseDTO> GetProcedureCase(int procedureCaseId)
        {
            var response = await SingletonObject<JalviZaRestClient>.Instance.Get<ProcedureCaseDTO>(JalviZaConstants.RestProcedureCasesPath + "/" + procedureCaseId.ToString());
            if (response != null)
            {
                return response.Data;
            }
            return null;
        }

        public async Task<ProcedureCaseDownloadLogDTO> StartProcedureCaseDownload(int procedureCaseId)
        {
            // The start endpoint template is filled with the case ID only.
            string downloadAction = string.Format(JalviZaConstants.RestProcedureCaseStartDownloadPath, procedureCaseId.ToString());
            var postDTO = new ProcedureDownloadPostDTO(procedureCaseId);
            var response = await SingletonObject<JalviZaRestClient>.Instance.SendWithResponse<ProcedureCaseDownloadLogDTO>(downloadAction, postDTO, true);
            if (response != null)
            {
                return response.Data;
            }
            return null;
        }

        public async Task<ProcedureCaseDownloadLogDTO> FinishProcedureCaseDownload(int procedureCaseId, string token)
        {
            // The finish endpoint template is filled with the case ID and the caller's token.
            string downloadAction = string.Format(JalviZaConstants.RestProcedureCaseFinishDownloadPath, procedureCaseId.ToString(), token);
            var postDTO = new ProcedureDownloadPostDTO(procedureCaseId);
            var response = await SingletonObject<JalviZaRestClient>.Instance.SendWithResponse<ProcedureCaseDownloadLogDTO>(downloadAction, postDTO, true);
            if (response != null)
            {
                return response.Data;
            }
            return null;
        }
    }
}
