/*
 * One page of procedures, together with the paginated response metadata.
 */
using System.Collections.Generic;
using JaltaTra.BusinessLayer.Models;

namespace JaltaTra.DataAccessLayer.DTO
{
    public class ProceduresDTO : LaravelPaginatedBaseDTO<List<Procedure>>
    {
    }
}
