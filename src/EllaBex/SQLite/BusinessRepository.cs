using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EllaBex.SQLite
{
    /// <summary>
    /// Reads and writes one entity type. Predicates are turned into SQL by sqlite-net.
    /// </summary>
    public class BusinessRepository<T> where T : class, IBusinessEntity, new()
    {
        protected SQLiteDatabase db;

        public BusinessRepository(SQLiteDatabase db)
        {
            this.db = db;
        }

        public Task<List<T>> GetItems()
        {
            return db.Connection.Table<T>().ToListAsync();
        }

        public Task<List<T>> GetItems(Expression<Func<T, bool>> predicate)
        {
            return db.Connection.Table<T>().Where(predicate).ToListAsync();
        }

        /// <summary>
        /// Null when there is no row with this id.
        /// </summary>
        public Task<T> GetItem(int id)
        {
            return db.Connection.FindAsync<T>(id);
        }

        public Task<int> GetItemsCount(Expression<Func<T, bool>> predicate)
        {
            return db.Connection.Table<T>().Where(predicate).CountAsync();
        }

        /// <summary>
        /// An item with an ID keeps it (insert or replace); one without gets a new one. Returns the ID.
        /// </summary>
        public virtual async Task<int> SaveItem(T item)
        {
            if (item.ID != 0)
            {
                await db.Connection.InsertOrReplaceAsync(item);
            }
            else
            {
                await db.Connection.InsertAsync(item);
            }
            return item.ID;
        }

        public Task<int> InsertReplaceItem(T item)
        {
            return db.Connection.InsertOrReplaceAsync(item);
        }

        public virtual Task<int> DeleteItem(int id)
        {
            return db.Connection.DeleteAsync<T>(id);
        }
    }
}
