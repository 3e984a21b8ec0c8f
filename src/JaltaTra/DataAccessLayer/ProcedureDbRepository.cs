/*
 * SQLite repository for procedures using only the generic base operations; loading a procedure
 * case uses it to fetch the case's procedure by ID.
 */
using JaltaTra.BusinessLayer.Models;
using UnityEngine;
using EllaBex.SQLite;

namespace JaltaTra.DataAccessLayer
{
    public class ProcedureDbRepository : BusinessRepository<Procedure>
    {
        public ProcedureDbRepository(SQLiteDatabase db) : base(db)
        {
        }
    }
}
