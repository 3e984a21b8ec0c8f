/*
 * SQLite repository for specialties, relying only on the generic base operations.
 */
using EllaBex.SQLite;
using JaltaTra.BusinessLayer.Models;

namespace JaltaTra.DataAccessLayer
{
    public class SpecialtyDbRepository : BusinessRepository<Specialty>
    {
        public SpecialtyDbRepository(SQLiteDatabase db) : base(db)
        {
        }
    }
}
