/*
 * Repository for step videos. Delete takes a step ID, not a video ID, and removes every video row
 * of that step in one statement.
 */
using System.Threading.Tasks;
using JaltaTra.BusinessLayer.Models;
using EllaBex.SQLite;

namespace JaltaTra.DataAccessLayer
{
    public class ProcedureStepVideoDbRepository : BusinessRepository<ProcedureStepVideo>
    {
        public ProcedureStepVideoDbRepository(SQLiteDatabase db) : base(db)
        {
        }

        public async Task Delete(int procedureStepId)
        {
            string sql = "DELETE FROM ProcedureStepVideo WHERE ProcedureStepID = ?";
            await db.Connection.ExecuteAsync(sql, procedureStepId);
        }
    }
}
