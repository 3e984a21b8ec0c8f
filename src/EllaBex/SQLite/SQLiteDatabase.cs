using System.IO;
using SQLite;
using UnityEngine;

namespace EllaBex.SQLite
{
    /// <summary>
    /// An entity stored in its own table, keyed by ID.
    /// </summary>
    public interface IBusinessEntity
    {
        int ID { get; set; }
    }

    /// <summary>
    /// A SQLite database file in Application.persistentDataPath.
    /// </summary>
    public class SQLiteDatabase
    {
        protected SQLiteAsyncConnection connection;

        public SQLiteDatabase(string databaseName)
        {
            connection = new SQLiteAsyncConnection(Path.Combine(Application.persistentDataPath, databaseName));
        }

        public SQLiteAsyncConnection Connection => connection;
    }
}
