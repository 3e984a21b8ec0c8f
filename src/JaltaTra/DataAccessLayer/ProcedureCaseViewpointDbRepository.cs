/*
 * Reads and writes the display order of a case's camera viewpoints in the ProcedureCaseViewpoint
 * join table.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using JaltaTra.BusinessLayer.Models;
using EllaBex.SQLite;

namespace JaltaTra.DataAccessLayer
{
    public class ProcedureCaseViewpointDbRepository
    {
        protected SQLiteDatabase db;

        public ProcedureCaseViewpointDbRepository(SQLiteDatabase db)
        {
            this.db = db;
        }

        public async Task UpdateCameraViewpointsOrder(ProcedureCase procedureCase)
        {
            if (procedureCase.CameraViewpoints != null)
            {
                // Each viewpoint's list index becomes its OrderNr, one UPDATE per viewpoint: the
                // list [A, B] stores A as 0 and B as 1. A null list writes nothing.
                for (int i = 0; i < procedureCase.CameraViewpoints.Count; ++i)
                {
                    string sql = "Update ProcedureCaseViewpoint SET OrderNr = ? WHERE ProcedureCaseID = ? AND CameraViewpointID = ?";
                    await db.Connection.ExecuteAsync(sql, i, procedureCase.ID, procedureCase.CameraViewpoints[i].ID);
                }
            }
        }

        public async Task<List<ProcedureCaseViewpoint>> GetProcedureCaseViewpoints(int procedureCaseId)
        {
            // Rows come back in ascending OrderNr, which the viewpoint sort in procedure case
            // loading depends on.
            string SQL = "SELECT * FROM ProcedureCaseViewpoint WHERE ProcedureCaseID = ? ORDER BY OrderNr ASC";
            return await db.Connection.QueryAsync<ProcedureCaseViewpoint>(SQL, procedureCaseId);
        }
    }
}
