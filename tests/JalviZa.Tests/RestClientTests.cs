/*
 * Drives the app's REST client, authenticator and repositories the way the app calls them. They
 * run against a LibraryServer that each test starts on the port the app's classes were pointed at.
 * The class shares the InProcess collection, so no two tests touch the statics at once. SignInAs
 * performs the OAuth password grant, and SignedIn hands the resulting access token to the manager
 * for the remote calls that follow. The tests cover sign-in, reading procedures and cases, counted
 * downloads with file checks, a lost connection, refused tokens and the client version check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EllaBex.Auth;
using EllaBex.Auth.BusinessLayer;
using JaltaTra;
using JaltaTra.BusinessLayer.Models;
using JaltaTra.DataAccessLayer;
using Xunit;

namespace JalviZa.Tests
{
    /// <summary>The REST client and repositories, called as the app calls them, against the server replacement.</summary>
    [Collection("InProcess")]
    public class RestClientTests
    {
        /// <summary>
        /// Sets the token path on the shared client before signing in. Returns the authenticator,
        /// so callers can read either its account or its error message.
        /// </summary>
        public static async Task<PasswordGrantAuthenticator> SignInAs(string email, string password)
        {
            JalviZaRestClient.Instance.OAuthTokenPath = JalviZaConstants.RestOAuthTokenPath;
            PasswordGrantAuthenticator signIn = new PasswordGrantAuthenticator(JalviZaConstants.ServiceId, JalviZaConstants.ClientId, JalviZaConstants.ClientSecret, JalviZaRestClient.Instance.Login);
            signIn.SetCredentials(email, password);
            await signIn.SignInAsync(CancellationToken.None);
            return signIn;
        }

        /// <summary>
        /// Signs in against the server and puts the token on the manager's account, which every
        /// remote call made through the manager here depends on.
        /// </summary>
        internal static async Task SignedIn(JalviZaApplicationManager manager, string email = "anna.visser@example.org", string password = "anna-pass")
        {
            PasswordGrantAuthAccount account = (PasswordGrantAuthAccount)(await SignInAs(email, password)).Account;
            manager.SetAccount(new JalviZaAuthAccount { AccessToken = account.AccessToken });
        }

        [Fact]
        public void SignInGivesAnAccountForTheRightPasswordOnly()
        {
            // The server is disposed when the test ends, so each test starts its own on the same
            // in-process port.
            using var server = TestServer.ForThisProcess();
            InProcess.Run(async manager =>
            {
                PasswordGrantAuthenticator right = await SignInAs("anna.visser@example.org", "anna-pass");
                // The right password yields a token that is still valid with RefreshMinutes of
                // margin. A wrong one leaves Account null and carries the server's error text.
                Assert.True(((PasswordGrantAuthAccount)right.Account).IsAccessTokenValid(JalviZaConstants.RefreshMinutes));
                PasswordGrantAuthenticator wrong = await SignInAs("anna.visser@example.org", "nope");
                Assert.Null(wrong.Account);
                Assert.Equal("The user credentials were incorrect.", wrong.ErrorMessage);
            });
        }

        [Fact]
        public void SignedInUserReadsUserProceduresAndCases()
        {
            using var server = TestServer.ForThisProcess();
            InProcess.Run(async manager =>
            {
                await SignedIn(manager);
                Assert.Equal("Anna Visser", (await manager.GetCurrentUser()).Name);
                // Specialty 1 lists procedures 1 and 2. The keyword matches regardless of case and
                // finds Cholecystectomy under 0 but not under specialty 1.
                Assert.Equal(new[] { 1, 2 }, (await manager.GetRemoteProcedures(1)).Select(p => p.ID));
                Assert.Equal("Cholecystectomy", (await manager.GetRemoteProcedures(0, "CHOLE")).Single().Name);
                Assert.Empty(await manager.GetRemoteProcedures(1, "CHOLE"));
                List<ProcedureCase> cases = await manager.GetRemoteProcedureCases(1, "rev");
                Assert.Equal(1f, cases.Single().DownloadsLeft);
                ProcedureCase whole = await manager.GetRemoteProcedureCase(2);
                Assert.Equal(new DateTime(2025, 6, 3), whole.RecordingDate);
                Assert.Equal("Orthopaedics", whole.Procedure.Specialty.Name);
                Assert.Equal(CameraViewpoint.CameraType.Video360, whole.GetCameraViewpoint(3).MyCameraType);
                Assert.Equal(8, whole.Steps.Sum(s => s.ProcedureStepVideos.Count));
                Assert.Equal(90f, whole.Steps[0].GetVideo(3, whole.GetFullResolution()).InitialLon);
                Assert.Equal("step-3.png", whole.Steps[0].Image.FileName);
            });
        }

        [Fact]
        public void DownloadsAreCountedCheckedAndWrittenWhole()
        {
            using var server = TestServer.ForThisProcess();
            InProcess.Run(async manager =>
            {
                await SignedIn(manager);
                ProcedureCase procedureCase = await manager.GetRemoteProcedureCase(2);
                // Case 3 cannot be started. Case 2 starts once: that spends its only download, so
                // its count drops to zero and a second start returns null.
                Assert.Null(await manager.StartProcedureCaseDownload(3));
                ProcedureCaseDownloadLog log = await manager.StartProcedureCaseDownload(2);
                Assert.Equal(0f, (await manager.GetRemoteProcedureCases(1, "rev")).Single().DownloadsLeft);
                Assert.Null(await manager.StartProcedureCaseDownload(2));
                // The downloads below run with the log's token set on the case.
                procedureCase.DownloadToken = log.Token;

                int progress = 0;
                // One counter spans all three downloads, so at least one progress event per file
                // is expected.
                EventHandler<TeldeVik.RestClient.DownloadProgressEventArgs> count = (s, e) => progress++;
                JalviZaRestClient.Instance.OnFileDownloadProgress += count;
                await JalviZaRestClient.Instance.DownloadSponsorImage(procedureCase, CancellationToken.None);
                Image image = procedureCase.Steps[0].Image;
                await JalviZaRestClient.Instance.DownloadImage(procedureCase, image, CancellationToken.None);
                ProcedureStepVideo video = procedureCase.Steps[0].ProcedureStepVideos[0];
                // GenerateFilePath gives the video its local path before the download, and
                // HasDownloadedFile later checks that path.
                video.GenerateFilePath(procedureCase);
                await JalviZaRestClient.Instance.DownloadVideo(procedureCase, video, CancellationToken.None);
                JalviZaRestClient.Instance.OnFileDownloadProgress -= count;

                // The sponsor logo is checked against its local path, absolute path and recorded
                // size.
                Assert.True(procedureCase.HasDownloadedSponsorLogoFile(procedureCase.SponsorLogoFileLocalPath, procedureCase.SponsorLogoFileAbsolutePath, procedureCase.SponsorLogoFileSize));
                Assert.True(image.HasDownloadedFile());
                Assert.True(video.HasDownloadedFile());
                Assert.True(progress >= 3);

                ProcedureStepVideo cancelled = procedureCase.Steps[1].ProcedureStepVideos[0];
                cancelled.GenerateFilePath(procedureCase);
                // A token that is already cancelled must leave no downloaded file behind.
                await JalviZaRestClient.Instance.DownloadVideo(procedureCase, cancelled, new CancellationToken(true));
                Assert.False(cancelled.HasDownloadedFile());

                // Finishing with the log's token sets FinishedAt once. A second finish with the
                // same token returns null.
                Assert.NotNull((await manager.FinishProcedureCaseDownload(2, log.Token)).FinishedAt);
                Assert.Null(await manager.FinishProcedureCaseDownload(2, log.Token));
            });
        }

        [Fact]
        public void TestConnectionFollowsTheServer()
        {
            // Not in a using block, because the test stops the server partway through to see the
            // connection drop.
            var server = TestServer.ForThisProcess();
            InProcess.Run(async manager =>
            {
                Assert.True((await JalviZaRestClient.Instance.TestConnection("testrequest")).IsConnected);
                server.Dispose();
                var down = await JalviZaRestClient.Instance.TestConnection("testrequest");
                Assert.False(down.IsConnected);
                Assert.Equal("You are not connected to the internet", down.ErrorMessage);
            });
        }

        [Fact]
        public void UnknownTokensAndOldClientsAreToldSo()
        {
            using var server = TestServer.ForThisProcess();
            InProcess.Run(async manager =>
            {
                // With a token the server does not know, the repository returns an error result
                // with a message instead of throwing.
                JalviZaRestClient.Instance.SetAccessToken("not-a-token");
                var refused = await ProcedureRepository.Instance.GetProcedures(0, "");
                Assert.True(refused.IsError);
                Assert.False(string.IsNullOrEmpty(refused.ErrorMessage));

                await SignedIn(manager);
                Assert.True((await new VersionRepository().GetVersionCheck()).ClientVersionValid);
                // Raising the server's minimum above the app's version makes the same check report
                // the client as invalid.
                server.MinimumClientVersion = "2.0.0";
                Assert.False((await new VersionRepository().GetVersionCheck()).ClientVersionValid);
            });
        }
    }
}
