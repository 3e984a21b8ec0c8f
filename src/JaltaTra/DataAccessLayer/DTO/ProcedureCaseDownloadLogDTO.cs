/*
 * Response wrapper pairing the shared status fields with one ProcedureCaseDownloadLog.
 */
using JaltaTra.BusinessLayer.Models;

namespace JaltaTra.DataAccessLayer.DTO
{
    public class ProcedureCaseDownloadLogDTO : BaseDTO
    {
        public ProcedureCaseDownloadLog ProcedureCaseDownloadLog { get; set; }
    }
}
