/*
 * Adds schema setup and teardown for the app's ten entity tables to the SQLite database base
 * class. CreateTables first awaits WaitForMainThread, then starts every table creation at once and
 * waits for all of them. Any failure there is logged and swallowed, so callers see a completed
 * task either way. DropTables removes the same tables one after another and lets exceptions reach
 * the caller.
 */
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

                // The ten creations run concurrently. WhenAll faults if any of them fails, and
                // awaiting it rethrows only the first exception into the catch below.
                await Task.WhenAll(
                    connection.CreateTableAsync<Specialty>(),
                    connection.CreateTableAsync<Procedure>(),
                    connection.CreateTableAsync<ProcedureCase>(),
                    connection.CreateTableAsync<ProcedureStep>(),
                    connection.CreateTableAsync<ProcedureStepVideo>(),
                    connection.CreateTableAsync<CameraViewpoint>(),
                    connection.CreateTableAsync<ProcedureCaseViewpoint>(),
                    connection.CreateTableAsync<VideoResolution>(),
                    connection.CreateTableAsync<ProcedureCaseVideoResolution>(),
                    connection.CreateTableAsync<Image>());

                Debug.Log("CreateTables end");
            }
            catch (Exception e)
            {
                // Only the message is logged, so the stack trace is lost and the task still
                // completes normally.
                Debug.LogError(e.Message);
            }
        }


        /// <summary>
        /// Drop all SQlite tables
        /// </summary>
        /// <returns></returns>
        public async Task DropTables()
        {
            // Each drop finishes before the next starts, so a failure stops the sequence and
            // leaves the later tables in place.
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
