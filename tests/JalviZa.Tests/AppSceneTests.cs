/*
 * Drives the app's main scene end to end. Each test starts a server with TestServer.ForAnApp and
 * starts the app against its Root through AppRun. It then sends console commands (type, click,
 * toggle, submit, wait) and checks the text screens they return, which are lines of the form 'name
 * [kind] text', with Contains. SignIn, Online and OpenHipCasesOnline build on one another: each
 * expects the screen the previous one left, so OpenHipCasesOnline needs a signed-in app. Results
 * that depend on the server are awaited with WaitFor or WaitUntil, which poll the screen until a
 * condition holds or fail after their timeout. To check what survives a restart, a test keeps the
 * first run's DataPath and starts a second AppRun on it once the first is disposed.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace JalviZa.Tests
{
    /// <summary>The app's main scene against the library server replacement, driven as a user drives it.</summary>
    public class AppSceneTests
    {
        /// <summary>
        /// These are the credentials SignIn uses by default. The wrong-password test types the same
        /// email with another password, and the menu test expects this email on screen.
        /// </summary>
        public const string Anna = "anna.visser@example.org", AnnaPassword = "anna-pass";

        /// <summary>Signs in on the login screen and waits for the main menu.</summary>
        public static string SignIn(AppRun app, string email = Anna, string password = AnnaPassword)
        {
            // Typing starts only once the email field is on screen, so the login screen is up
            // before the keystrokes arrive.
            app.WaitFor("txtEmail [input]");
            app.Do("type txtEmail " + email);
            app.Do("type txtPassword " + password);
            app.Do("click btnLogin");
            // A turned-on procedures tab marks the main menu. One more 'wait 1' is sent and its
            // screen is returned, so callers assert on a screen taken after that wait.
            app.WaitFor("tglProcedures [toggle on]");
            return app.Do("wait 1");
        }

        static string Online(AppRun app)
        {
            // Turning online mode on should bring in the server's procedures. Cholecystectomy
            // appearing is taken as the sign that they have arrived.
            app.Do("toggle tglOnlineMode");
            return app.WaitFor("lblProcedureName [label] Cholecystectomy");
        }

        /// <summary>Lists the server's procedures and opens the first one's (Hip replacement) cases.</summary>
        public static string OpenHipCasesOnline(AppRun app)
        {
            Online(app);
            // The '#1' suffix picks the first cell named ProcedureCell(Clone). WaitUntil needs
            // both case names, so a screen showing only one of them does not pass.
            app.Do("click ProcedureCell(Clone)#1");
            return app.WaitUntil(s => s.Contains("lblProcedureCaseName [label] Posterior approach") && s.Contains("lblProcedureCaseName [label] Revision"), "the cases of Hip replacement");
        }

        [Fact]
        public void SigningInOpensTheMainMenuAndAWrongPasswordIsTold()
        {
            // The using declarations dispose the app first and then the server. AppRun's Dispose
            // closes stdin and kills the process if it has not exited within ten seconds.
            using var server = TestServer.ForAnApp();
            using AppRun app = new AppRun(apiRoot: server.Root);
            app.WaitFor("txtEmail [input]");
            app.Do("type txtEmail " + Anna);
            app.Do("type txtPassword wrong");
            app.Do("click btnLogin");
            // After the refusal the typed password is still in its field and the login button is
            // still there. That lets the same run sign in right after with SignIn.
            string refused = app.WaitFor("lblErrorMessage [label] Could not sign in. Check your user credentials.");
            Assert.Contains("txtPassword [input] wrong", refused);
            Assert.Contains("btnLogin [button]", refused);

            string menu = SignIn(app);
            Assert.Contains("lblUserName [label] Anna Visser", menu);
            Assert.Contains("lblUserEmail [label] " + Anna, menu);
            Assert.Contains("lblClientVersion [label] v1.0.3", menu);
            // A new AppRun without a dataPath gets a fresh temporary folder, and this run expects
            // a download badge of 0 there.
            Assert.Contains("lblBadgeDownload [label] 0", menu);
        }

        [Fact]
        public void SigningInWithTheServerDownSaysSo()
        {
            using AppRun app = new AppRun(apiRoot: "http://127.0.0.1:" + TestServer.FreePort() + "/");
            app.WaitFor("txtEmail [input]");
            app.Do("type txtEmail " + Anna);
            app.Do("type txtPassword " + AnnaPassword);
            app.Do("click btnLogin");
            app.WaitFor("lblErrorMessage [label] You are not connected to the internet");
        }

        [Fact]
        public void TheNextStartOpensTheMainMenuWhileTheTokenIsValid()
        {
            using var server = TestServer.ForAnApp();
            string dataPath;
            // The inner using ends the first run before the second starts on the same DataPath.
            // The second run can therefore reach the main menu only through what the first one
            // saved there.
            using (AppRun first = new AppRun(apiRoot: server.Root))
            {
                SignIn(first);
                dataPath = first.DataPath;
            }
            using AppRun next = new AppRun(apiRoot: server.Root, dataPath: dataPath);
            // There is no SignIn here: the main menu must come up on its own and show the saved
            // user's name.
            Assert.Contains("lblUserName [label] Anna Visser", next.WaitFor("tglProcedures [toggle on]"));
        }

        [Fact]
        public void TabsShowTheirScreenAndQuitEndsTheApp()
        {
            using var server = TestServer.ForAnApp();
            using AppRun app = new AppRun(apiRoot: server.Root);
            SignIn(app);
            app.Do("toggle tglSettings");
            // Each tab switch is checked by waiting for the old screen's controller name to leave
            // the screen, then asserting the new controller is there.
            string settings = app.WaitUntil(s => !s.Contains("ProceduresViewController"), "the procedures screen to hide");
            Assert.Contains("SettingsViewController", settings);
            app.Do("toggle tglDownloads");
            string downloads = app.WaitUntil(s => !s.Contains("SettingsViewController"), "the settings screen to hide");
            Assert.Contains("DownloadTableViewController", downloads);
            app.Do("click btnQuit");
            // HasExited waits up to ten seconds for the process to end, so the quit button must
            // close the app within that time.
            Assert.True(app.HasExited);
        }

        [Fact]
        public void LogoutConfirmsForgetsTheAccountAndShowsTheLogin()
        {
            using var server = TestServer.ForAnApp();
            string dataPath;
            using (AppRun app = new AppRun(apiRoot: server.Root))
            {
                SignIn(app);
                // Logout first asks for confirmation. Here the first popup button confirms, after
                // which the login screen shows without the procedures tab.
                Assert.Contains("Do you want to log out?", app.Do("click btnLogout"));
                app.Do("click PopupButton(Clone)#1");
                Assert.DoesNotContain("tglProcedures", app.WaitFor("btnLogin [button]"));
                // Signing in again in the same run checks that the app still works after a logout.
                Assert.Contains("lblUserName [label] Anna Visser", SignIn(app));
                dataPath = app.DataPath;
                app.Do("click btnLogout");
                app.Do("click PopupButton(Clone)#1");
                app.WaitFor("btnLogin [button]");
            }
            using AppRun next = new AppRun(apiRoot: server.Root, dataPath: dataPath);
            // After the restart on the logged-out folder, the login screen must show and, even
            // after a 'wait 4', no procedures tab appears, so no account was kept.
            next.WaitFor("txtEmail [input]");
            Assert.DoesNotContain("tglProcedures", next.Do("wait 4"));
        }

        [Fact]
        public void ProceduresAreLocalThenMergedOnlineAndFilteredByName()
        {
            using var server = TestServer.ForAnApp();
            using AppRun app = new AppRun(apiRoot: server.Root);
            // Right after sign-in in a fresh data folder no ProcedureCell is on screen. Procedures
            // appear only once Online has turned online mode on.
            Assert.DoesNotContain("ProcedureCell", SignIn(app));
            Online(app);
            // The upper-case keyword must leave exactly one procedure label. Waiting for
            // Cholecystectomy to disappear tells when the filter has run.
            app.Do("type txtKeyword KNEE");
            app.Do("click btnSearch");
            string found = app.WaitUntil(s => !s.Contains("Cholecystectomy"), "the search to filter");
            Assert.Equal(1, Regex.Matches(found, "lblProcedureName").Count);
            app.Do("click btnClearSearch");
            app.WaitFor("lblProcedureName [label] Cholecystectomy");
            app.Do("type txtKeyword hip");
            // Submitting the keyword field is expected to filter just as the search button does.
            app.Do("submit txtKeyword");
            app.WaitUntil(s => s.Contains("Hip replacement") && !s.Contains("Knee"), "the submitted search to filter");
        }

        [Fact]
        public void OnlineModeWithTheServerDownWarnsAndSwitchesOff()
        {
            // There is no using here because the server is disposed by hand after sign-in. It is
            // already down when online mode is turned on.
            var server = TestServer.ForAnApp();
            using AppRun app = new AppRun(apiRoot: server.Root);
            SignIn(app);
            server.Dispose();
            app.Do("toggle tglOnlineMode");
            string warned = app.WaitFor("You are not connected to the internet.");
            // After the warning, the online toggle must switch itself back to off.
            Assert.Contains("tglOnlineMode [toggle off]", app.WaitFor("tglOnlineMode [toggle off]"));
            Assert.Contains("lblWindowTitle [label] Warning", warned);
        }

        [Fact]
        public void ACasesScreenListsTheProceduresCasesWithTheirDownloadsLeft()
        {
            using var server = TestServer.ForAnApp();
            using AppRun app = new AppRun(apiRoot: server.Root);
            SignIn(app);
            string cases = OpenHipCasesOnline(app);
            Assert.Contains("lblCaseTitle [label] Hip replacement Cases", cases);
            Assert.Contains("lblPatientInfo [label] Female - 67yo", cases);
            Assert.Contains("lblPathology [label] Aseptic loosening", cases);
            // The difficulty image is printed with its size and colour, so this line pins the
            // colour the listed case shows.
            Assert.Contains("imgDifficulty [image 100x100 #EB383A]", cases);
            Assert.Contains("lblMessage [label] Downloads left: 3", cases);
            Assert.Contains("btnDownload [button]", cases);
            // The 'ProcedureCaseTableViewController/' prefix picks the case screen's own search
            // field and buttons, which share their names with the procedures screen's.
            app.Do("type ProcedureCaseTableViewController/txtKeyword rev");
            app.Do("click ProcedureCaseTableViewController/btnSearch");
            app.WaitUntil(s => s.Contains("Revision") && !s.Contains("Posterior approach"), "the cases search to filter");
            app.Do("click ProcedureCaseTableViewController/btnClearSearch");
            app.WaitFor("lblProcedureCaseName [label] Posterior approach");

            // The second procedure cell replaces the listed cases with its own. Its case has no
            // downloads left, so the download button is disabled and clicking the case asks for a
            // download first.
            app.Do("click ProcedureCell(Clone)#2");
            string knee = app.WaitFor("lblProcedureCaseName [label] Meniscus repair");
            Assert.Contains("lblMessage [label] No downloads left", knee);
            Assert.Contains("btnDownload [button disabled]", knee);
            app.Do("click lblProcedureCaseName");
            app.WaitFor("lblMessage [label] You should download this case before opening it");
        }

        [Fact]
        public void AnOldClientIsToldAndAnUnknownTokenGoesBackToTheLogin()
        {
            using var server = TestServer.ForAnApp();
            // With 2.0.0 as the minimum, sign-in ends in the Incompatible version window, yet the
            // run still leaves its data folder behind for the next start.
            server.MinimumClientVersion = "2.0.0";
            string dataPath;
            using (AppRun app = new AppRun(apiRoot: server.Root))
            {
                SignIn(app);
                app.WaitFor("lblWindowTitle [label] Incompatible version");
                dataPath = app.DataPath;
            }
            // Against a fresh server the app still opens the main menu from the saved data. Its
            // first online request then shows an Unauthenticated warning and goes back to the
            // login screen.
            using var fresh = TestServer.ForAnApp();
            using AppRun again = new AppRun(apiRoot: fresh.Root, dataPath: dataPath);
            again.WaitFor("tglProcedures [toggle on]");
            again.Do("wait 1");
            again.Do("toggle tglOnlineMode");
            string warned = again.WaitFor("lblWindowTitle [label] Warning");
            Assert.Contains("txtEmail [input]", again.WaitFor("txtEmail [input]"));
            Assert.Contains("Unauthenticated", warned);
        }
    }
}
