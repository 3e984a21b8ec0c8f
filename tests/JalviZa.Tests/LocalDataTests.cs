/*
 * Checks the manager's local store end to end: cases built from server-shaped JSON are saved, read
 * back, filtered, deleted and wiped. Each test runs inside InProcess.Run, so it starts from an
 * empty data folder. Most checks read through the manager. Reopen opens a second database object
 * on the same file to count raw rows the manager has no query for. The fourth test goes below the
 * manager to the case repository to mark cases as downloading, then reads them through a brand-new
 * connection.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using JaltaTra.DataAccessLayer;
using JaltaTra.DataLayer;
using UnityEngine;
using Xunit;
using Image = JaltaTra.BusinessLayer.Models.Image;

namespace JalviZa.Tests
{
    [Collection("InProcess")]
    public class LocalDataTests
    {
        /// <summary>
        /// Listed high ID first, so the assertions can tell kept order apart from sorting by ID.
        /// Resolution 2 is the larger one, 640 by 360.
        /// </summary>
        static readonly int[] TwoViews = { 6, 5 }, TwoResolutions = { 2, 1 };

        /// <summary>
        /// A second database object on the file the manager uses, for reading tables directly.
        /// </summary>
        static JalviZaDatabase Reopen() => new JalviZaDatabase(JalviZaConstants.DbFileName);

        [Fact]
        public void SavedCaseComesBackWhole()
        {
            InProcess.Run(async manager =>
            {
                await manager.SaveNewProcedureCase(TestCases.Case(12, "Case A", 3, TwoViews, TwoResolutions));

                ProcedureCase loaded = await manager.GetLocalProcedureCase(12);

                // The JSON lists step 1 before step 0, so this shows that loading puts steps in
                // OrderNr order.
                Assert.Equal(new[] { 0, 1 }, loaded.Steps.Select(s => s.OrderNr));
                Assert.Equal(new[] { 6, 5 }, loaded.CameraViewpoints.Select(v => v.ID));
                Assert.Equal(2, loaded.VideoResolutions.Count);
                Assert.Equal("Procedure 3", loaded.Procedure.Name);
                Assert.Equal("s.png", loaded.Steps[0].Image.FileName);
                // Full resolution is resolution 2 here, and the first video of step 0 at it
                // belongs to viewpoint 6, the first viewpoint listed.
                ProcedureStepVideo first = loaded.Steps[0].GetVideos(loaded.GetFullResolution()).First();
                Assert.Equal(6, first.CameraViewpoint.ID);
                Assert.Equal(2, first.VideoResolution.ID);
                // Videos keep the JSON order, with viewpoint outer and resolution inner: 6/2, 6/1,
                // 5/2, 5/1.
                Assert.Equal(new[] { 6, 6, 5, 5 }, loaded.Steps[1].ProcedureStepVideos.Select(v => v.CameraViewpointID));
                // The case's procedure carries specialty 1 once, so saving writes exactly one
                // specialty row.
                Assert.Single(await Reopen().Connection.Table<Specialty>().ToListAsync());
            });
        }

        [Fact]
        public void KeywordsFilterCaseInsensitivelyAndEmptyListsAll()
        {
            InProcess.Run(async manager =>
            {
                await manager.SaveNewProcedureCase(TestCases.Case(12, "Hip Case", 3, TwoViews, TwoResolutions));
                await manager.SaveNewProcedureCase(TestCases.Case(13, "Knee Case", 4, TwoViews, TwoResolutions));

                // An empty keyword lists both procedures. "CEDURE 4" finds only Procedure 4, so
                // matching is by a case-insensitive part of the name.
                Assert.Equal(2, (await manager.GetLocalProcedures("")).Count);
                Assert.Equal(4, (await manager.GetLocalProcedures("CEDURE 4")).Single().ID);
                Assert.Empty(await manager.GetLocalProcedures("xyz"));
                // Here the number is the specialty ID: both procedures sit under specialty 1 and
                // none under 2.
                Assert.Equal(2, (await manager.GetLocalProcedures(1)).Count);
                Assert.Empty(await manager.GetLocalProcedures(2));
                // Cases are filtered by procedure ID first and then by keyword, so "knee" finds
                // case 13 under procedure 4 but nothing under procedure 3.
                Assert.Equal("Hip Case", (await manager.GetLocalProcedureCases(3, "")).Single().Name);
                Assert.Single(await manager.GetLocalProcedureCases(4, "knee"));
                Assert.Empty(await manager.GetLocalProcedureCases(3, "knee"));
            });
        }

        [Fact]
        public void DeletingACaseRemovesItsRowsAndFilesButKeepsWhatAnotherCaseShares()
        {
            InProcess.Run(async manager =>
            {
                // Both cases use procedure 3 and share viewpoint 5 and resolution 1. Only case 12
                // has viewpoint 6 and resolution 2.
                await manager.SaveNewProcedureCase(TestCases.Case(12, "A", 3, new[] { 5, 6 }, new[] { 1, 2 }));
                ProcedureCase other = TestCases.Case(13, "B", 3, new[] { 5 }, new[] { 1 });
                await manager.SaveNewProcedureCase(other);
                // Step 120 is case 12's order-0 step (12 * 10 + 0). A file is written into its
                // video folder so the delete has something on disk to remove.
                string videoFolder = (await manager.GetLocalProcedureCase(12)).GetVideoDownloadLocation(120);
                Directory.CreateDirectory(videoFolder);
                File.WriteAllText(Path.Combine(videoFolder, "v.mp4"), "x");

                await manager.DeleteProcedureCase(12);

                var connection = Reopen().Connection;
                Assert.Null(await manager.GetLocalProcedureCase(12));
                Assert.False(Directory.Exists(videoFolder));
                // Only case 13's steps 130 and 131 remain, with one image each and one video each
                // (one viewpoint at one resolution).
                Assert.Equal(new[] { 130, 131 }, (await connection.Table<ProcedureStep>().ToListAsync()).Select(s => s.ID).OrderBy(i => i));
                Assert.Equal(2, await connection.Table<Image>().CountAsync());
                Assert.Equal(2, await connection.Table<ProcedureStepVideo>().CountAsync());
                // Resolution 2 and viewpoint 6 went away with case 12. Resolution 1 and viewpoint
                // 5 stay because case 13 still uses them.
                Assert.Equal(new[] { 1 }, (await connection.Table<VideoResolution>().ToListAsync()).Select(r => r.ID));
                Assert.Equal(new[] { 5 }, (await connection.Table<CameraViewpoint>().ToListAsync()).Select(v => v.ID));
                Assert.Equal(1, await connection.Table<ProcedureCaseViewpoint>().CountAsync());
                Assert.Single(await manager.GetLocalProcedures(""));

                // Once the last case is gone, its procedure and resolutions go too. Deleting an ID
                // that was never saved must not throw.
                await manager.DeleteProcedureCase(13);
                Assert.Empty(await manager.GetLocalProcedures(""));
                Assert.Equal(0, await connection.Table<VideoResolution>().CountAsync());
                await manager.DeleteProcedureCase(99);
            });
        }

        [Fact]
        public void CasesStillDownloadingComeBackAfterANewConnectionOldestFirst()
        {
            InProcess.Run(async manager =>
            {
                // The repository gets its own connection to mark cases as downloading, separate
                // from the manager's.
                JalviZaDatabase database = Reopen();
                ProcedureCaseDbRepository repository = new ProcedureCaseDbRepository(database);
                foreach (int id in new[] { 13, 12, 14 })
                {
                    ProcedureCase procedureCase = TestCases.Case(id, "C" + id, 3, TwoViews, TwoResolutions);
                    await manager.SaveNewProcedureCase(procedureCase);
                    // Case 14 is saved but never started, so it must not come back.
                    if (id == 14) continue;
                    procedureCase.StartDownload();
                    await repository.SaveItem(procedureCase, false);
                    // The pause separates the two started cases in time, so case 13 is the older
                    // one.
                    await Task.Delay(20);
                }
                // Closing this connection means the read below can only succeed from what was
                // stored.
                await database.Connection.CloseAsync();

                var cases = await new ProcedureCaseDbRepository(Reopen()).GetCasesToDownload();

                Assert.Equal(new[] { 13, 12 }, cases.Select(c => c.ID));
                // Cases come back whole: 2 steps times 2 viewpoints times 2 resolutions gives 8
                // videos.
                Assert.Equal(8, cases[0].Steps.Sum(s => s.ProcedureStepVideos.Count));
                Assert.Equal(2, cases[1].CameraViewpoints.Count);
            });
        }

        [Fact]
        public void DeleteAllDataDropsTablesSettingsAccountAndFiles()
        {
            // The settings file is checked after Run returns, using the data path that Run hands
            // back.
            string dataPath = InProcess.Run(async manager =>
            {
                await manager.SaveNewProcedureCase(TestCases.Case(12, "A", 3, TwoViews, TwoResolutions));
                manager.SaveAuthAccount(new EllaBex.Auth.BusinessLayer.JalviZaAuthAccount { TokenType = "Bearer", ExpiresInSec = 60, AccessToken = "t", RefreshToken = "r" });
                Directory.CreateDirectory(JalviZaDownloadHelper.GetDataRootFolder());

                await manager.DeleteAllData();

                Assert.Null(manager.FindExistingAccount());
                Assert.False(Directory.Exists(JalviZaDownloadHelper.GetDataRootFolder()));
                // The tables are dropped, so even a fresh connection fails to query one.
                await Assert.ThrowsAnyAsync<SQLite.SQLiteException>(() => Reopen().Connection.Table<ProcedureCase>().CountAsync());
            });
            Assert.False(File.Exists(Path.Combine(dataPath, JalviZaConstants.AppSettingsFileName + ".json")));
        }
    }
}
