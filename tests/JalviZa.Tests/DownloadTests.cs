/*
 * Drives the app against the test server to download, resume and delete cases, and checks the
 * screens, the downloaded files and the server's records. StartDownload is the shared first step:
 * it signs in, opens the hip cases online and confirms the download of the first case. Files
 * counts what landed under the app's download folder. DownloadManagerTests runs the download
 * manager inside the test process, driving its queue by hand.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JaltaTra;
using Xunit;

namespace JalviZa.Tests
{
    /// <summary>Downloading, resuming and deleting cases in the app against the server replacement.</summary>
    public class DownloadTests
    {
        /// <summary>
        /// Holds the length of every source clip in the server's media folder. A downloaded video
        /// whose length matches none of these was only partly written.
        /// </summary>
        static readonly long[] WholeClips = Directory.GetFiles(Path.Combine(TestServer.DataFolder, "media"), "*.mp4").Select(f => new FileInfo(f).Length).ToArray();

        /// <summary>Signs in, opens the first procedure's cases online and downloads its first case.</summary>
        public static void StartDownload(AppRun app)
        {
            AppSceneTests.SignIn(app);
            AppSceneTests.OpenHipCasesOnline(app);
            string asked = app.Do("click btnDownload#1");
            Assert.Contains("lblWindowTitle [label] Download case", asked);
            // The server allows three downloads, and the dialog says one will be used.
            Assert.Contains("This will use 1 download from your remaining 3 downloads.", asked);
            app.Do("click PopupButton(Clone)#1");
            app.WaitUntil(s => !s.Contains("Popup(Clone)"), "the download popup to close");
        }

        /// <summary>
        /// Returns an empty array when the folder does not exist yet, so counts work before
        /// anything downloads. An empty folder name searches the whole download folder.
        /// </summary>
        static string[] Files(AppRun app, string folder, string pattern) =>
            Directory.Exists(Path.Combine(app.DataPath, "download", folder)) ? Directory.GetFiles(Path.Combine(app.DataPath, "download", folder), pattern, SearchOption.AllDirectories) : new string[0];

        [Fact]
        public void ADownloadFetchesEveryFileOneAtATimeThenFinishesOnTheServer()
        {
            using var server = TestServer.ForAnApp();
            using AppRun app = new AppRun(apiRoot: server.Root);
            StartDownload(app);
            string queued = app.WaitFor("lblMessage [label] Downloading...");
            Assert.Contains("lblBadgeDownload [label] 1", queued);
            // The server's count drops to 2 as soon as the case is queued, before its files
            // finish.
            Assert.Equal(2, server.DownloadsLeftFor(AppSceneTests.Anna, 1));

            app.Do("toggle tglDownloads");
            Assert.Contains("lblProcedureCaseName [label] Hip replacement - Posterior approach", app.WaitFor("DownloadCell(Clone)"));
            app.WaitFor("lblDownload [label] Downloading video");
            string done = app.WaitFor("lblDownload [label] Download complete", 90);
            Assert.Contains("lblTotalDownload [label] 100%", done);
            Assert.Contains("imgTotalDownloadFill [image 100x100 #26C23B]", done);
            // The finished case has eight videos, two step images and one sponsor logo on disk.
            Assert.Equal(8, Files(app, "videos", "*.mp4").Length);
            Assert.Equal(2, Files(app, "images", "*.png").Length);
            Assert.Single(Files(app, "logos", "*.png"));
            Assert.True(server.DownloadFinished(AppSceneTests.Anna, 1));

            app.Do("toggle tglProcedures");
            app.WaitFor("lblProcedureName [label] Hip replacement");
            app.Do("click ProcedureCell(Clone)#1");
            string listed = app.WaitFor("lblProcedureCaseName [label] Posterior approach");
            Assert.Contains("btnPlay [button]", listed);
        }

        [Fact]
        public void OnlyTheFinishedCasesCellShowsItComplete()
        {
            using var server = TestServer.ForAnApp();
            using AppRun app = new AppRun(apiRoot: server.Root);
            StartDownload(app);
            app.WaitFor("lblMessage [label] Downloading...");
            // Queues a second case behind the first. Only the first cell reaches 100%, while the
            // second still shows 0%.
            app.Do("click btnDownload#1");
            app.Do("click PopupButton(Clone)#1");
            app.WaitFor("lblBadgeDownload [label] 2");
            app.Do("toggle tglDownloads");
            string done = app.WaitFor("lblDownload [label] Download complete", 90);
            Assert.Equal("lblTotalDownload [label] 100%", AppRun.Line(done, "lblTotalDownload"));
            Assert.Equal("lblTotalDownload [label] 0%", AppRun.Line(done, "lblTotalDownload", 2));
        }

        [Fact]
        public void QuittingDuringADownloadResumesItOnTheNextStart()
        {
            using var server = TestServer.ForAnApp();
            // Throttling to 1200 bytes per second makes the first video slow enough to quit
            // halfway. The wait needs its progress strictly between 0 and 1.
            server.BytesPerSecond = 1200;
            AppRun app = new AppRun(apiRoot: server.Root);
            StartDownload(app);
            app.Do("toggle tglDownloads");
            app.WaitUntil(s => s.Contains("Downloading video 1/8") && !s.Contains("sliderCurrentDownload [slider 0.00]") && !s.Contains("sliderCurrentDownload [slider 1.00]"), "the first video half-way", 60);
            app.Do("quit");
            Assert.True(app.HasExited);
            // Single requires exactly one partial file on disk after the quit.
            string halfWritten = Files(app, "videos", "*.mp4").Single(f => !WholeClips.Contains(new FileInfo(f).Length));
            app.Dispose();

            server.BytesPerSecond = 0;
            using AppRun again = new AppRun(apiRoot: server.Root, dataPath: app.DataPath);
            again.WaitFor("tglProcedures [toggle on]");
            again.Do("wait 1");
            again.Do("toggle tglDownloads");
            again.WaitFor("lblDownload [label] Download complete", 90);
            // The partial file is deleted and then downloaded again, so all eight videos end up
            // present.
            Assert.False(File.Exists(halfWritten));
            again.WaitForLog("delete incomplete video");
            Assert.Equal(8, Files(again, "videos", "*.mp4").Length);
            Assert.True(server.DownloadFinished(AppSceneTests.Anna, 1));
        }

        [Fact]
        public void DeletingFromTheDownloadsScreenStopsAndRemovesTheCase()
        {
            using var server = TestServer.ForAnApp();
            using AppRun app = new AppRun(apiRoot: server.Root);
            StartDownload(app);
            app.Do("toggle tglDownloads");
            app.WaitFor("DownloadCell(Clone)");
            app.Do("wait 1");
            Assert.Contains("lblMessage [label] Delete this case?", app.Do("click DownloadCell(Clone)/btnDelete"));
            string deleting = app.Do("click PopupButton(Clone)#1");
            Assert.Contains("lblWindowTitle [label] Deleting", deleting);
            Assert.Contains("lblMessage [label] Please wait...", deleting);
            string after = app.WaitUntil(s => !s.Contains("DownloadCell(Clone)") && !s.Contains("Popup(Clone)"), "the case to leave the list");
            Assert.Contains("lblBadgeDownload [label] 0", after);
            // Deleting the queued case leaves no file anywhere under the download folder.
            Assert.Empty(Files(app, "", "*.*"));
        }

        [Fact]
        public void DeletingFromTheCasesScreenListsTheCaseAgainWithOneDownloadFewer()
        {
            using var server = TestServer.ForAnApp();
            using AppRun app = new AppRun(apiRoot: server.Root);
            StartDownload(app);
            app.WaitFor("lblMessage [label] Downloading...");
            Assert.Contains("Delete this case?", app.Do("click btnDelete#1"));
            app.Do("click PopupButton(Clone)#1");
            // After the delete the case is listed again, and the download it used is not returned:
            // two are left.
            string listed = app.WaitFor("lblMessage [label] Downloads left: 2");
            Assert.Contains("lblBadgeDownload [label] 0", listed);
        }
    }

    [Collection("InProcess")]
    public class DownloadManagerTests
    {
        [Fact]
        public void ACaseTheServerRefusesRaisesTheErrorAndIsNotQueued()
        {
            using var server = TestServer.ForThisProcess();
            // The server reached from this process refuses to start a download for case 3, and
            // case 99 has no data. Each failure raises one error event, in this order, and neither
            // case is queued.
            InProcess.Run(async manager =>
            {
                await RestClientTests.SignedIn(manager);
                await manager.InitializeDownloadManager();
                var errors = new System.Collections.Generic.List<string>();
                manager.DownloadManager.OnProcedureCaseDownloadError += (s, e) => errors.Add(e.Message);

                await manager.DownloadManager.DownloadProcedureCase(await manager.GetRemoteProcedureCase(3));
                await manager.DownloadManager.DownloadProcedureCase(new JaltaTra.BusinessLayer.Models.ProcedureCase { ID = 99 });

                manager.DownloadManager.StopDownloadService();
                Assert.Equal(new[] { "Error downloading case. Could not start download.", "Error downloading case. Could not get case data." }, errors);
                Assert.Equal(0, manager.DownloadManager.GetAmountDownloads());
            });
        }

        [Fact]
        public void ADownloadCutByTheNetworkLeavesTheQueueGoing()
        {
            var server = TestServer.ForThisProcess();
            InProcess.Run(async manager =>
            {
                await RestClientTests.SignedIn(manager);
                await manager.InitializeDownloadManager();
                // With the service stopped, the queue only advances through the explicit
                // CheckDownloadQueue calls below.
                manager.DownloadManager.StopDownloadService();
                await manager.DownloadManager.DownloadProcedureCase(await manager.GetRemoteProcedureCase(1));
                var queued = manager.DownloadManager.procedureCasesToDownload.Single();
                int Downloaded() => queued.Steps.SelectMany(s => s.ProcedureStepVideos).Count(v => v.IsDownloaded);
                await manager.DownloadManager.CheckDownloadQueue();

                // With the server gone, the next queue check downloads nothing and the case stays
                // queued.
                server.Dispose();
                await manager.DownloadManager.CheckDownloadQueue();
                Assert.Equal(0, Downloaded());

                server = TestServer.ForThisProcess();
                await RestClientTests.SignedIn(manager);
                // After a new server and a fresh sign-in, the queued case needs a new download
                // token. The next check then downloads exactly one video.
                queued.DownloadToken = (await manager.StartProcedureCaseDownload(1)).Token;
                await manager.DownloadManager.CheckDownloadQueue();
                Assert.Equal(1, Downloaded());
            });
            // The lambda reassigns server, so this disposes the second server.
            server.Dispose();
        }
    }
}
