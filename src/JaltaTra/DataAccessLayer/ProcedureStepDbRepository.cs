/*
 * Deletes all steps of a procedure case: each step's videos and its image are removed first, then
 * every step row of the case in one statement.
 */
using System.Threading.Tasks;
using JaltaTra.BusinessLayer.Models;
using EllaBex.SQLite;

namespace JaltaTra.DataAccessLayer
{
    public class ProcedureStepDbRepository : BusinessRepository<ProcedureStep>
    {
        public ProcedureStepDbRepository(SQLiteDatabase db) : base(db)
        {
        }

        public async Task Delete(int procedureCaseId)
        {
            var steps = await GetItems(x => x.ProcedureCaseID == procedureCaseId);

            var procedureStepVideoRepo = new ProcedureStepVideoDbRepository(db);
            var imageRepo = new ImageDbRepository(db);
            foreach (var step in steps)
            {
                // Dependent rows go first, because the step IDs and ImageIds come from the loaded
                // steps and are gone once the step rows are deleted.
                await procedureStepVideoRepo.Delete(step.ID);
                await imageRepo.DeleteItem(step.ImageId);
            }

            string sql = "DELETE FROM ProcedureStep WHERE ProcedureCaseID = ?";
            await db.Connection.ExecuteAsync(sql, procedureCaseId);
        }
    }
}
