/*
 * Runs the app as a separate process and drives its settings screen through text commands. Each
 * test reads back both the screen dump and the settings JSON saved in the data folder. Most tests
 * start from the shared DownloadedCase fixture, whose data already hold a downloaded case with
 * eight videos; the first test signs in against its own server instead. The tests check that
 * resolution and fullscreen are applied, saved and used on the next start, and that Escape leaves
 * fullscreen and saves that. They also check that moving the data folder, or onto a data disk,
 * carries the files, survives a failed move and keeps cases playable.
 */
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalviZa.Tests
{
    /// <summary>The settings screen: resolution, fullscreen, data folder and data disk.</summary>
    [Collection("Downloaded")]
    public class SettingsTests
    {
        readonly DownloadedCase downloaded;

        public SettingsTests(DownloadedCase downloaded) => this.downloaded = downloaded;

        /// <summary>
        /// Reads the settings file the app writes into its data folder, fresh on every call.
        /// </summary>
        static JObject Saved(AppRun app) => JObject.Parse(File.ReadAllText(Path.Combine(app.DataPath, "jalviza-deo-settings.json")));

        /// <summary>
        /// Opens the settings tab and waits for its path label. It then waits one more second so
        /// the screen settles, and returns the dump from that wait for callers to inspect.
        /// </summary>
        static string OpenSettings(AppRun app)
        {
            app.Do("toggle tglSettings");
            app.WaitFor("lblSettingsPath");
            return app.Do("wait 1");
        }

        [Fact]
        public void ResolutionAndFullscreenAreAppliedSavedAndUsedOnTheNextStart()
        {
            using var server = TestServer.ForAnApp();
            string dataPath;
            using (AppRun app = new AppRun(apiRoot: server.Root))
            {
                AppSceneTests.SignIn(app);
                JObject fresh = Saved(app);
                // The first start saves 1280 by 720, windowed, before anything is changed.
                Assert.Equal((1280, 720, false), ((int)fresh["ResolutionWidth"], (int)fresh["ResolutionHeight"], (bool)fresh["Fullscreen"]));
                string settings = OpenSettings(app);
                Assert.Contains("ddlResolutions [dropdown] 1280 - 720 {1280 - 720, 1280 - 800, 1366 - 768, 1600 - 900, 1920 - 1080}", settings);
                Assert.Contains("tglFullscreen [toggle off]", settings);
                Assert.Contains("lblCurrentPath [label] " + app.DataPath + "/download/", settings);
                Assert.Contains("lblSettingsPath [label] " + app.DataPath, settings);
                Assert.Matches(@"lblCurrentDataDisk \[label\] .+ \(\d+GB free space\)", settings);

                // Index 4 is the fifth entry, 1920 - 1080, in the list the dropdown shows above.
                app.Do("choose ddlResolutions 4");
                app.Do("toggle tglFullscreen");
                // Saving resizes the canvas at once and writes the new values.
                Assert.Contains("Canvas [panel 1920x1080]", app.Do("click btnSave"));
                JObject saved = Saved(app);
                Assert.Equal((1920, 1080, true), ((int)saved["ResolutionWidth"], (int)saved["ResolutionHeight"], (bool)saved["Fullscreen"]));
                dataPath = app.DataPath;
            }
            using AppRun next = new AppRun(apiRoot: server.Root, dataPath: dataPath);
            next.WaitFor("Canvas [panel 1920x1080]");
            next.WaitFor("tglProcedures [toggle on]");
            next.Do("wait 1");
            Assert.Contains("tglFullscreen [toggle on]", OpenSettings(next));
        }

        [Fact]
        public void EscapeLeavesFullscreenAndSavesThat()
        {
            using AppRun app = downloaded.Start(copy =>
            {
                // The copied data folder is edited before the app starts, giving a width of 1000
                // that is not in the dropdown list.
                string file = Path.Combine(copy, "jalviza-deo-settings.json");
                JObject settings = JObject.Parse(File.ReadAllText(file));
                settings["ResolutionWidth"] = 1000;
                File.WriteAllText(file, settings.ToString());
            });
            OpenSettings(app);
            app.Do("toggle tglFullscreen");
            app.Do("click btnSave");
            Assert.True((bool)Saved(app)["Fullscreen"]);
            // Saving fullscreen leaves the edited width untouched.
            Assert.Equal(1000, (int)Saved(app)["ResolutionWidth"]);
            // Escape turns fullscreen off and saves that straight away, without Save being
            // clicked.
            app.Do("key Escape");
            Assert.False((bool)Saved(app)["Fullscreen"]);
            // Switching to the downloads tab closes settings, so the reopened screen must show
            // fullscreen off.
            app.Do("toggle tglDownloads");
            app.WaitUntil(s => !s.Contains("SettingsViewController"), "the settings screen to close");
            Assert.Contains("tglFullscreen [toggle off]", OpenSettings(app));
        }

        [Fact]
        public void AChosenDataFolderTakesTheDownloadedFilesAndCasesStillPlay()
        {
            using AppRun app = downloaded.Start();
            // A plain file named images sits where the move needs a folder, so saving this choice
            // fails.
            string blocked = Directory.CreateTempSubdirectory("jalviza-data-").FullName;
            File.WriteAllText(Path.Combine(blocked, "images"), "");
            OpenSettings(app);
            app.Answer("click btnSelectDataPath", blocked);
            app.Do("click btnSave");
            app.WaitFor("lblMessage [label] An error occured: ", 30);
            // The failed move leaves DataPath unset and all eight videos in the default download
            // folder.
            Assert.Null((string)Saved(app)["DataPath"]);
            Assert.Equal(8, Directory.GetFiles(Path.Combine(app.DataPath, "download", "videos"), "*.mp4", SearchOption.AllDirectories).Length);
            // Clicking the popup button closes the error before the second try.
            app.Do("click PopupButton(Clone)#1");
            app.WaitUntil(s => !s.Contains("Popup(Clone)"), "the error to close");

            // another file system, where a folder cannot be renamed into place
            string folder = Directory.CreateDirectory(Path.Combine("/dev/shm", Path.GetFileName(Directory.CreateTempSubdirectory("jalviza-data-").FullName))).FullName;
            // Answer replies to the folder picker with the path and returns the screen, which
            // shows the picker's title and the new path before saving.
            string chosen = app.Answer("click btnSelectDataPath", folder);
            Assert.Contains("? Select DLivemed data folder", chosen);
            Assert.Contains("lblCurrentPath [label] " + folder, chosen);
            app.Do("click btnSave");
            app.WaitFor("lblMessage [label] Moving data folder. Do not turn of this application during this process.");
            // Moving takes time, so up to 30 seconds are allowed for the popup to close.
            app.WaitUntil(s => !s.Contains("Popup(Clone)"), "the move to end", 30);

            Assert.Equal(folder, (string)Saved(app)["DataPath"]);
            Assert.Equal(8, Directory.GetFiles(Path.Combine(folder, "videos"), "*.mp4", SearchOption.AllDirectories).Length);
            // The videos now exist only in the new folder: the old videos folder is gone.
            Assert.False(Directory.Exists(Path.Combine(app.DataPath, "download", "videos")));
            app.Do("toggle tglProcedures");
            app.WaitFor("ProcedureCell(Clone)");
            // Opening the case shows one of its video files, so cases still play after the move.
            Assert.Contains(downloaded.VideoFile(21, 2, 2), CaseViewTests.Open(app));
            // The folder sits outside the temp folder, so the test removes it itself.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ADataDiskTakesTheDataFolderUnderItsDownloadsFolder()
        {
            // The disk move is expected to land in alrara/downloads at the root of the temp
            // folder's drive.
            string target = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "alrara", "downloads");
            // Remembered so that cleanup deletes the folder only if this test created it.
            bool existed = Directory.Exists(target);
            using AppRun app = downloaded.Start();
            try
            {
                OpenSettings(app);
                app.Do("click btnSelectDataDisk");
                string disks = app.Do("wait 1");
                // The disk screen shows one disk toggled on, with its free space. Cancelling
                // closes the screen without moving anything.
                Assert.Contains("DataDiskToggle(Clone) [toggle on]", disks);
                Assert.Matches(@"lblDisk \[label\] .+ \(\d+GB free space\)", disks);
                app.Do("click SelectDataDiskViewController/btnCancel");
                app.WaitUntil(s => !s.Contains("SelectDataDiskViewController"), "the disk screen to close");

                app.Do("click btnSelectDataDisk");
                app.Do("wait 1");
                // Saving on the disk screen asks first. The popup button confirms, and then the
                // move starts.
                Assert.Contains("lblMessage [label] Move datafolder to ", app.Do("click SelectDataDiskViewController/btnSave"));
                app.Do("click PopupButton(Clone)#1");
                app.WaitFor("lblMessage [label] Moving data folder. Do not turn of this application during this process.");
                app.WaitFor("lblWindowTitle [label] Success", 30);

                Assert.Equal(target, (string)Saved(app)["DataPath"]);
                Assert.False(Directory.Exists(Path.Combine(app.DataPath, "download")));
                // The case's eight videos end up under videos/1/2 in the new folder.
                Assert.Equal(8, Directory.GetFiles(Path.Combine(target, "videos", "1", "2"), "*.mp4", SearchOption.AllDirectories).Length);
                // A second StartDownloadCheckAutoUpdate in the log shows the download service
                // started again after the move.
                app.WaitUntil(_ => Regex.Matches(app.Log, "StartDownloadCheckAutoUpdate").Count >= 2, "the download service to resume");
            }
            finally
            {
                // Deletes alrara, the parent of downloads, so nothing the test made stays at the
                // disk root.
                if (!existed && Directory.Exists(target)) Directory.Delete(Path.GetDirectoryName(target), true);
            }
        }
    }
}
