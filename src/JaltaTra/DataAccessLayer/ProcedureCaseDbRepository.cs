/*
 * SQLite persistence for procedure cases. Saving can write the whole object graph recursively and
 * then store the camera viewpoint order. LoadRelations fills a case's children and procedure,
 * sorts steps by OrderNr, and links each video to its viewpoint and resolution objects. It then
 * orders viewpoints by their stored OrderNr and each step's videos by that viewpoint order.
 * GetCasesToDownload returns the cases marked as downloading, oldest start first, with relations
 * loaded. DeleteItem removes the case, its steps with their videos and images, and its join rows.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using JaltaTra.BusinessLayer.Models;
using UnityEngine;
using EllaBex.SQLite;
using EllaBex.AwaitHelpers;
using SQLiteNetExtensionsAsync.Extensions;
using System.Linq;

namespace JaltaTra.DataAccessLayer
{
    public class ProcedureCaseDbRepository : BusinessRepository<ProcedureCase>
    {
        public ProcedureCaseDbRepository(SQLiteDatabase db) : base(db)
        {
        }

        public async Task<int> SaveItem(ProcedureCase item, bool withChildren = false)
        {
            try
            {
                // The base save runs first and supplies the returned id; a second
                // insert-or-replace then writes either the full graph or just the row.
                var id = await base.SaveItem(item);
                if (withChildren)
                {
                    await db.Connection.InsertOrReplaceWithChildrenAsync(item, recursive: true);
                    var repo = new ProcedureCaseViewpointDbRepository(db);
                    // The order update runs after the children are written, because its UPDATE
                    // only changes join rows that already exist.
                    await repo.UpdateCameraViewpointsOrder(item);
                }
                else
                {
                    await db.Connection.InsertOrReplaceAsync(item);
                }
                return id;
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
            }
            // Returns 0 when saving throws; the exception message is only logged.
            return 0;
        }

        public async Task LoadRelations(ProcedureCase procedureCase)
        {
            try
            {
                await db.Connection.GetChildrenAsync(procedureCase, true);
                var repo = new ProcedureDbRepository(db);
                procedureCase.Procedure = await repo.GetItem(procedureCase.ProcedureID);
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex.Message);
                // On failure the case is returned as loaded so far, with none of the sorting or
                // linking below applied.
                return;
            }

            procedureCase.Steps = procedureCase.Steps.OrderBy(arg => arg.OrderNr).ToList();

            foreach (var step in procedureCase.Steps)
            {
                foreach (var video in step.ProcedureStepVideos)
                {
                    // Each video gets its viewpoint and resolution by ID lookup in the case's
                    // loaded collections, so the objects are shared with those lists.
                    video.CameraViewpoint = procedureCase.GetCameraViewpoint(video.CameraViewpointID);
                    video.VideoResolution = procedureCase.GetVideoResolution(video.VideoResolutionID);
                }
            }

            var procedureCaseViewpointRepo = new ProcedureCaseViewpointDbRepository(db);
            var procedureCaseViewpoints = await procedureCaseViewpointRepo.GetProcedureCaseViewpoints(procedureCase.ID);

            // Viewpoints are ordered by their position in the join rows sorted by OrderNr. With
            // join rows for viewpoints [7, 3], viewpoint 7 has index 0 and 3 has index 1, so 7
            // sorts first. A viewpoint with no join row gets index -1 and sorts ahead of all
            // others.
            procedureCase.CameraViewpoints.Sort(delegate (CameraViewpoint x, CameraViewpoint y)
            {
                int xIndex = procedureCaseViewpoints.FindIndex(obj => obj.CameraViewpointID == x.ID);
                int yIndex = procedureCaseViewpoints.FindIndex(obj => obj.CameraViewpointID == y.ID);
                if (xIndex > yIndex)
                {
                    return 1;
                }
                else if (xIndex < yIndex)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            });

            foreach (var step in procedureCase.Steps)
            {
                if (step.ProcedureStepVideos != null)
                {
                    step.ProcedureStepVideos.Sort(delegate (ProcedureStepVideo x, ProcedureStepVideo y)
                    {
                        // Videos follow the viewpoint order just set. IndexOf finds the viewpoint
                        // object linked above, taken from this same list.
                        int xIndex = procedureCase.CameraViewpoints.IndexOf(x.CameraViewpoint);
                        int yIndex = procedureCase.CameraViewpoints.IndexOf(y.CameraViewpoint);
                        if (xIndex > yIndex)
                        {
                            return 1;
                        }
                        else if (xIndex < yIndex)
                        {
                            return -1;
                        }
                        else
                        {
                            return 0;
                        }
                    });
                }
            }
        }

        public virtual async Task<List<ProcedureCase>> GetCasesToDownload()
        {
            // Ensure we are on the main thread
            await new WaitForMainThread();

            // Only cases flagged IsDownloading are returned, with the earliest
            // DownloadStartDateUTC first.
            var downloadedProcedureCases = await db.Connection.Table<ProcedureCase>()
                                              .Where(x => x.IsDownloading == true)
                                              .OrderBy(x => x.DownloadStartDateUTC)
                                              .ToListAsync();

            foreach (var item in downloadedProcedureCases)
            {
                // Relations are loaded one case at a time, each awaited before the next.
                await LoadRelations(item);
            }

            return downloadedProcedureCases;
        }

        public override async Task<int> DeleteItem(int id)
        {
            var item = await GetItem(id);
            if (item != null)
            {
                // The recursive delete runs only when the case exists; steps are then removed by
                // case ID along with their videos and images.
                await db.Connection.DeleteAsync(item, recursive: true);
                var repo = new ProcedureStepDbRepository(db);
                await repo.Delete(id);
            }

            // Join rows are deleted by ID even when no case was found, and the given id is
            // returned in both cases.
            string sqlVideoResolution = "DELETE FROM ProcedureCaseVideoResolution WHERE ProcedureCaseID = ?";
            await db.Connection.ExecuteAsync(sqlVideoResolution, id);

            string sqlCameraViewpoint = "DELETE FROM ProcedureCaseViewpoint WHERE ProcedureCaseID = ?";
            await db.Connection.ExecuteAsync(sqlCameraViewpoint, id);

            return id;
        }
    }
}
