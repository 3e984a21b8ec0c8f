using System;
using JaltaTra.BusinessLayer.Models;

using System.Threading.Tasks;
using EllaBex.SQLite;

namespace JaltaTra.DataAccessLayer
{
    /// <summary>
    /// ImageDbRepository class for database communication
    /// </summary>
    public class ImageDbRepository : BusinessRepository<Image>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="db"></param>
        public ImageDbRepository(SQLiteDatabase db) : base(db) { }

        /// <summary>
        /// Save Image entity, insert or replace it
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override async Task<int> SaveItem(Image item)
        {
            try
            {
                return await db.Connection.InsertOrReplaceAsync(item);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
