/*
 * Request body posted when a procedure case download starts or finishes, serialized as JSON with
 * the single key procedureCaseId.
 */
using Newtonsoft.Json;
using JaltaTra.BusinessLayer.Models;

namespace JaltaTra.DataAccessLayer.DTO
{
    public class ProcedureDownloadPostDTO
    {
        [JsonProperty("procedureCaseId")]
        public int ProcedureCaseId { get; set; }

        public ProcedureDownloadPostDTO(int procedureCaseId)
        {
            ProcedureCaseId = procedureCaseId;
        }

    }
}
