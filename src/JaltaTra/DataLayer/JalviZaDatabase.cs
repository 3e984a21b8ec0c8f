using TeldeVik.Helpers;
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using EllaBex.AwaitHelpers;
using EllaBex.SQLite;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace JaltaTra.DataLayer
{
    /// <summary>
    /// Database class for the application.
    /// </summary>
    public class JalviZaDatabase : SQLiteDatabase
    {
        public JalviZaDatabase(string DatabaseName) : base(DatabaseName)
        {
        }

        /// <summary>
        ///  Create SQlite tables
        /// </summary>
        public async Task CreateTables()
        {
            Debug.Log("SQLITE DIRECTIVE ------- ELSE");
            try
            {
                Debug.Log("CreateTables start");

                await new WaitForMainThread();

                Task t1 = connection.CreateTableAsync<Specialty>();
                Task t2 = connection.CreateTableAsync<Procedure>();
                Task t3 = connection.CreateTableAsync<ProcedureCase>();
                Task t4 = connection.CreateTableAsync<ProcedureStep>();
                Task t5 = connection.CreateTableAsync<ProcedureStepVideo>();
                Task t6 = connection.CreateTableAsync<CameraViewpoint>();
                Task t7 = connection.CreateTableAsync<ProcedureCaseViewpoint>();
                Task t8 = connection.CreateTableAsync<VideoResolution>();
                Task t9 = connection.CreateTableAsync<ProcedureCaseVideoResolution>();
                Task t10 = connection.CreateTableAsync<Image>();

                await Task.WhenAll(t1, t2, t3, t4, t5, t6, t7, t8, t9, t10);

                Debug.Log("CreateTables end");
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }


        /// <summary>
        /// Drop all SQlite tables
        /// </summary>
        /// <returns></returns>
        public async Task DropTables()
        {
            await connection.DropTableAsync<Specialty>();
            await connection.DropTableAsync<Procedure>();
            await connection.DropTableAsync<ProcedureCase>();
            await connection.DropTableAsync<ProcedureStep>();
            await connection.DropTableAsync<ProcedureStepVideo>();
            await connection.DropTableAsync<CameraViewpoint>();
            await connection.DropTableAsync<ProcedureCaseViewpoint>();
            await connection.DropTableAsync<VideoResolution>();
            await connection.DropTableAsync<ProcedureCaseVideoResolution>();
            await connection.DropTableAsync<Image>();
        }
    }
}
