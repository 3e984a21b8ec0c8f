/*
 * Runs the app end to end against a test server, on a case that the DownloadedCase fixture
 * downloads once per test collection. Each test calls Start, which launches the app on a fresh
 * copy of that download, and usually Open, which plays the case. The tests then assert on the text
 * screen dumps that the app returns. VideoFile reads the app's database to find which downloaded
 * file each player should show. Time pulls a player's position out of a dump, so tests can compare
 * players for sync and progress.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using SQLite;
using Xunit;

namespace JalviZa.Tests
{
    /// <summary>A case (Revision: a 2D and a 360° viewpoint) downloaded once through the app; each test watches a copy.</summary>
    public sealed class DownloadedCase : IDisposable
    {
        public const string Ben = "ben.jansen@example.org";
        /// <summary>
        /// The server lives as long as the fixture and is disposed in Dispose, after the
        /// collection's last test.
        /// </summary>
        public readonly LibraryServer.Server Server = TestServer.ForAnApp();
        /// <summary>
        /// Set once after the download completes. Start copies from this folder and VideoFile reads
        /// its database, so the tests never write to it.
        /// </summary>
        readonly string dataPath;

        /// <summary>
        /// xUnit builds this once for the "Downloaded" collection, so the slow sign-in and download
        /// run a single time for all CaseViewTests. The wait for "Download complete" allows 120,
        /// longer than the other waits.
        /// </summary>
        public DownloadedCase()
        {
            using AppRun app = new AppRun(apiRoot: Server.Root);
            AppSceneTests.SignIn(app, Ben, "ben-pass");
            AppSceneTests.OpenHipCasesOnline(app);
            app.Do("click btnDownload#2");
            app.Do("click PopupButton(Clone)#1");
            app.WaitUntil(s => !s.Contains("Popup(Clone)"), "the download popup to close");
            app.Do("toggle tglDownloads");
            app.WaitFor("lblDownload [label] Download complete", 120);
            dataPath = app.DataPath;
        }

        /// <summary>The app on a copy of the downloaded data, signed in by itself.</summary>
        public AppRun Start(Action<string> change = null)
        {
            // A fresh copy per call keeps each test's file changes and app state away from the
            // other tests and from the source download.
            string copy = Directory.CreateTempSubdirectory("jalviza-").FullName;
            foreach (string file in Directory.GetFiles(dataPath, "*", SearchOption.AllDirectories))
            {
                // Keeping the relative path keeps the folder layout, so download/videos/… in the
                // source lands at download/videos/… in the copy. The directory must exist before
                // File.Copy can write there.
                string target = Path.Combine(copy, Path.GetRelativePath(dataPath, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Runs before the app starts, so the app sees the altered files at launch. The
            // missing-file test uses this to delete a video.
            change?.Invoke(copy);
            AppRun app = new AppRun(apiRoot: Server.Root, dataPath: copy);
            app.WaitFor("tglProcedures [toggle on]");
            app.Do("wait 1");
            return app;
        }

        /// <summary>The downloaded file of step, viewpoint and resolution, by the app's database.</summary>
        public string VideoFile(int step, int viewpoint, int resolution)
        {
            using SQLiteConnection db = new SQLiteConnection(Path.Combine(dataPath, JalviZaConstants.DbFileName));
            // First throws if no row has this step, viewpoint and resolution. Only the file name
            // is returned, and the copies keep the same names, so the result also matches what a
            // copied run shows.
            ProcedureStepVideo video = db.Table<ProcedureStepVideo>().Where(v => v.ProcedureStepID == step && v.CameraViewpointID == viewpoint && v.VideoResolutionID == resolution).First();
            return Path.GetFileName(video.VideoFileLocalPath);
        }

        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// Ties DownloadedCase to every class marked [Collection("Downloaded")]. xUnit runs those tests
    /// one after another, sharing one fixture instance.
    /// </summary>
    [CollectionDefinition("Downloaded")]
    public class DownloadedCollection : ICollectionFixture<DownloadedCase>
    {
    }

    [Collection("Downloaded")]
    public class CaseViewTests
    {
        readonly DownloadedCase downloaded;

        public CaseViewTests(DownloadedCase downloaded) => this.downloaded = downloaded;

        /// <summary>Opens the downloaded case from its cases screen and waits for its players to play.</summary>
        public static string Open(AppRun app)
        {
            app.Do("click ProcedureCell(Clone)#1");
            app.WaitFor("lblProcedureCaseName [label] Revision");
            app.Do("click btnPlay#1");
            return app.WaitUntil(s => s.Contains("VideoView360(Clone)") && !s.Contains("loadingPanel") && s.Contains("s playing]"), "the case to play");
        }

        /// <summary>
        /// Takes the nth line for the named element and returns the number before the slash. For
        /// example, a line containing " 3.25/12.00s playing" gives 3.25. InvariantCulture makes "."
        /// parse as the decimal point on any machine locale.
        /// </summary>
        static double Time(string screen, string name, int n = 1) =>
            double.Parse(Regex.Match(AppRun.Line(screen, name, n), @" ([0-9.]+)/[0-9.]+s").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

        [Fact]
        public void OpeningShowsTheStepsTheInformationAndEveryViewpointPlayingInSync()
        {
            using AppRun app = downloaded.Start();
            app.Do("click ProcedureCell(Clone)#1");
            app.WaitFor("lblProcedureCaseName [label] Revision");
            app.Do("click btnPlay#1");
            // The loading panel is still up when the case name first appears, before the players
            // start.
            Assert.Contains("loadingPanel", app.WaitFor("lblCaseName [label] Revision"));
            string playing = app.WaitUntil(s => !s.Contains("loadingPanel") && s.Contains("s playing]"), "the case to play");

            Assert.Contains("lblCaseName [label] Revision", playing);
            Assert.Matches(@"lblOrderNr \[label\] 1\s+lblName \[label\] Exposure[\s\S]+lblOrderNr \[label\] 2\s+lblName \[label\] Extraction", playing);
            Assert.Contains("lblTitle [label] Exposure", playing);
            Assert.Contains("lblDescription [label] Exposing the old implant", playing);
            Assert.Contains("imgStep [button 201_step-3.png", playing);
            // For step 21, the first display shows viewpoint 2 at resolution 2 and the second
            // display shows the same viewpoint at resolution 1. The 360 target shows viewpoint 3
            // at resolution 1.
            Assert.Contains(downloaded.VideoFile(21, 2, 2), AppRun.Line(playing, "displayUGUI"));
            Assert.Contains(downloaded.VideoFile(21, 2, 1), AppRun.Line(playing, "displayUGUI", 2));
            Assert.Contains(downloaded.VideoFile(21, 3, 1), AppRun.Line(playing, "rawImageTarget"));
            Assert.Equal(new[] { "lblViewpoint [label] Surgeon", "lblViewpoint [label] Surgeon", "lblViewpoint [label] Room 360" }, new[] { 1, 2, 3 }.Select(n => AppRun.Line(playing, "lblViewpoint", n)));
            Assert.Contains("lblTotalTime [label] 00:12", playing);
            Assert.Contains("MainMenuViewController [panel 60x720]", app.WaitFor("MainMenuViewController [panel 60x720]"));

            string later = app.Do("wait 1.5");
            // After the 1.5 s wait, the main player must have moved on by more than a second. The
            // 360 player must stay within 0.1 s of it, which is the sync check.
            Assert.True(Time(later, "displayUGUI") > Time(playing, "displayUGUI") + 1);
            Assert.InRange(Time(later, "rawImageTarget") - Time(later, "displayUGUI"), -0.1, 0.1);
            Assert.NotEqual(AppRun.Line(playing, "sliderTime"), AppRun.Line(later, "sliderTime"));
            Assert.Matches(@"lblCurrentTime \[label\] 00:0[1-9]", later);

            app.Do("click btnBack");
            // The menu panel is 60 wide while the case is open and goes back to 300 when it
            // closes.
            app.WaitFor("MainMenuViewController [panel 300x720]");
            string back = app.WaitUntil(s => !s.Contains("ProcedureCaseViewController"), "the case screen to close");
            Assert.Contains("lblProcedureCaseName [label] Revision", back);
        }

        [Fact]
        public void ACaseInTheQueueOrWithAFileMissingDoesNotOpen()
        {
            using AppRun missing = downloaded.Start(copy => File.Delete(Directory.GetFiles(Path.Combine(copy, "download", "videos"), "*.mp4", SearchOption.AllDirectories)[0]));
            missing.Do("click ProcedureCell(Clone)#1");
            missing.WaitFor("lblProcedureCaseName [label] Revision");
            missing.Do("click btnPlay#1");
            missing.WaitFor("lblMessage [label] Not all files are found. Delete this case and download it again.");

            missing.Do("click PopupButton(Clone)#1");
            // Goes online and queues another case. Clicking that case's name while it is still
            // queued must give the queue message instead of opening it.
            missing.Do("toggle tglOnlineMode");
            missing.WaitFor("lblProcedureName [label] Cholecystectomy");
            missing.Do("click ProcedureCell(Clone)#1");
            missing.WaitFor("lblProcedureCaseName [label] Posterior approach");
            missing.Do("click btnDownload#1");
            missing.Do("click PopupButton(Clone)#1");
            missing.WaitFor("lblMessage [label] Downloading...");
            missing.Do("click lblProcedureCaseName#2");
            missing.WaitFor("This case is in the download queue. You can open it once the download is complete");
        }

        [Fact]
        public void PlayPausesAndResumesEveryPlayer()
        {
            using AppRun app = downloaded.Start();
            Open(app);
            string paused = app.Do("click ProcedureCaseViewController/btnPlay");
            // After pausing, no player reports playing and all three report paused. The play and
            // pause icons swap.
            Assert.Equal(0, Regex.Matches(paused, "s playing").Count);
            Assert.Equal(3, Regex.Matches(paused, "s paused").Count);
            Assert.Contains("imgPlay [", paused);
            Assert.DoesNotContain("imgPauze [", paused);
            string resumed = app.Do("click ProcedureCaseViewController/btnPlay");
            Assert.Equal(3, Regex.Matches(resumed, "s playing").Count);
            Assert.Contains("imgPauze [", resumed);
            app.Do("slide sliderTime 0.95");
            // The \1 back-reference matches only when the position equals the length, so this
            // waits until all three players sit paused at their end. Pressing Play then restarts
            // all three at 0.00.
            app.WaitUntil(s => Regex.Matches(s, @" ([0-9.]+)/\1s paused").Count == 3, "every player to end");
            Assert.Equal(3, Regex.Matches(app.Do("click ProcedureCaseViewController/btnPlay"), " 0.00/[0-9.]+s playing").Count);
        }

        [Fact]
        public void ScrubbingSeeksTheMainPlayerThenEveryPlayerAndPlaysOn()
        {
            using AppRun app = downloaded.Start();
            Open(app);
            string scrubbed = app.Do("slide sliderTime 0.75");
            // The case lasts 12 s (lblTotalTime 00:12), so the 0.75 slider position seeks the main
            // player to 0.75 × 12 = 9 s. It stays paused until the other players have caught up.
            Assert.InRange(Time(scrubbed, "displayUGUI"), 8.9, 9.1);
            Assert.Contains("s paused", scrubbed);
            string synced = app.WaitUntil(s => Regex.Matches(s, "s playing").Count == 3, "every player to play on");
            // Once all three play on, the second display has moved from 9 s by at most about 1.5
            // s, and the 360 player is within 0.1 s of the main one.
            Assert.InRange(Time(synced, "displayUGUI", 2), 8.9, 10.5);
            Assert.InRange(Time(synced, "rawImageTarget") - Time(synced, "displayUGUI"), -0.1, 0.1);
        }

        [Fact]
        public void AThumbnailBecomesTheMainViewAndA360ViewTurnsWhenDragged()
        {
            using AppRun app = downloaded.Start();
            string before = Open(app);
            // Clicking the 360 thumbnail makes it the main view, so the 2D main view goes away and
            // the 360 camera starts at -10,90.
            string switched = app.Do("click VideoView360(Clone)");
            Assert.DoesNotContain("mainVideoView2d", switched);
            Assert.Contains("camera -10.00,90.00", AppRun.Line(switched, "rawImageTarget"));
            string main360 = app.WaitUntil(s => Regex.Matches(s, "s playing").Count == 3, "the switched view to play on");
            // As main view, viewpoint 3 now plays its resolution 2 file, and its time does not
            // fall behind the earlier main time.
            Assert.Contains(downloaded.VideoFile(21, 3, 2), AppRun.Line(main360, "rawImageTarget"));
            Assert.True(Time(main360, "rawImageTarget") >= Time(before, "displayUGUI"));
            // A drag of 100 right and -50 moves the camera from -10,90 to -15,80. The first value
            // changes by 0.1 per unit of the second drag number, and the second value by -0.1 per
            // unit of the first.
            Assert.Contains("camera -15.00,80.00", AppRun.Line(app.Do("drag mainVideoView360/rawImageTarget 100 -50"), "rawImageTarget"));
        }

        [Fact]
        public void ZoomAndFullscreenChangeTheMainViewAndTheInformation()
        {
            using AppRun app = downloaded.Start();
            Open(app);
            // One zoom-in gives uv 0.98, and two zoom-outs remove the uv entirely.
            Assert.Contains("uv 0.98", AppRun.Line(app.Do("click btnZoomIn"), "displayUGUI"));
            app.Do("click btnZoomOut");
            Assert.DoesNotContain("uv", AppRun.Line(app.Do("click btnZoomOut"), "displayUGUI"));
            for (int i = 0; i < 40; i++) app.Do("click btnZoomIn");
            // If each click kept removing 0.02, 40 clicks would pass 0.30. Ending at 0.30 shows
            // that zoom stops at that limit.
            Assert.Contains("uv 0.30", AppRun.Line(app.Do("screen"), "displayUGUI"));

            string fullscreen = app.Do("click ProcedureCaseViewController/btnFullscreen");
            Assert.Contains("btnFullscreen [button minimizeSprite]", fullscreen);
            // Fullscreen grows the main video panel from 960x540 to 1280x720 and swaps the
            // button's sprite.
            Assert.StartsWith("mainVideoPanel [panel 1280x720]", AppRun.Line(fullscreen, "mainVideoPanel"));
            string normal = app.Do("click ProcedureCaseViewController/btnFullscreen");
            Assert.Contains("btnFullscreen [button maximizeSprite]", normal);
            Assert.StartsWith("mainVideoPanel [panel 960x540]", AppRun.Line(normal, "mainVideoPanel"));

            string info = app.Do("click ProcedureCaseInformationViewController/btnFullscreen");
            Assert.StartsWith("infoContainerView [panel 1280x720]", AppRun.Line(info, "infoContainerView"));
            // Clicking the step image toggles its preferred size between 64x48 and 100x75.
            string zoomed = app.Do("click imgStep");
            Assert.Contains("preferred 64x48", AppRun.Line(zoomed, "imgStep"));
            Assert.Contains("preferred 100x75", AppRun.Line(app.Do("click imgStep"), "imgStep"));
        }

        [Fact]
        public void ChoosingAnotherStepShowsItAndLoadsItsVideos()
        {
            using AppRun app = downloaded.Start();
            Open(app);
            app.Do("click StepCell(Clone)#2");
            // Step 2's clips are 8 s long, and the wait needs all three players on them before
            // checking files and camera.
            string second = app.WaitUntil(s => s.Contains("lblTitle [label] Extraction") && Regex.Matches(s, "/8.00s playing").Count == 3, "step 2 to play");
            Assert.Contains(downloaded.VideoFile(22, 2, 2), AppRun.Line(second, "displayUGUI"));
            // The 360 camera takes step 2's initial angle of 5,180.
            Assert.Contains("camera 5.00,180.00", AppRun.Line(second, "rawImageTarget"));
            Assert.Contains("imgStep [button 202_step-4.png", second);
        }

        [Fact]
        public void LosingFocusPausesAndRegainingItResumes()
        {
            using AppRun app = downloaded.Start();
            Open(app);
            // Losing focus pauses all three players, and they stay paused for the next half second
            // until focus returns.
            Assert.Equal(3, Regex.Matches(app.Do("focus off"), "s paused").Count);
            Assert.Equal(3, Regex.Matches(app.Do("wait 0.5"), "s paused").Count);
            app.Do("focus on");
            app.WaitUntil(s => Regex.Matches(s, "s playing").Count == 3, "the players to resume");
        }
    }
}
