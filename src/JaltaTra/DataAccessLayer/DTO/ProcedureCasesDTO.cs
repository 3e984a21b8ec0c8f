/*
 * One page of procedure cases, together with the paginated response metadata.
 */
using System.Collections.Generic;
using JaltaTra.BusinessLayer.Models;

namespace JaltaTra.DataAccessLayer.DTO
{
    public class ProcedureCasesDTO : LaravelPaginatedBaseDTO<List<ProcedureCase>>
    {
    }
}
