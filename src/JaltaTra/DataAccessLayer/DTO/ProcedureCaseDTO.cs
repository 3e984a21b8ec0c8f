/*
 * Response wrapper pairing the shared status fields with a single ProcedureCase.
 */
using JaltaTra.BusinessLayer.Models;

namespace JaltaTra.DataAccessLayer.DTO
{
    public class ProcedureCaseDTO : BaseDTO
    {
        public ProcedureCase ProcedureCase { get; set; }
    }
}
