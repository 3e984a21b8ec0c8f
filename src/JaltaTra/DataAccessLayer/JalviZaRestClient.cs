/*
 * REST client, set up with its JSON settings and API root, that downloads a procedure case's media
 * to local disk. Each public download works out a target directory and file path from the case.
 * The image and sponsor logo downloads also store a relative path on the model. Each download
 * fills an endpoint template with IDs, then goes through the shared Download helper, which creates
 * the directory before fetching. Videos need an extra round trip: the server first returns a
 * download link, and nothing is downloaded when that response is null.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using JaltaTra.BusinessLayer.Models;
using JaltaTra.DataAccessLayer.DTO;
using TeldeVik.RestClient;
using Newtonsoft.Json;
using TeldeVik.Helpers;
using UnityEngine;

namespace JaltaTra.DataAccessLayer
{
    public class JalviZaRestClient : FsRestClient<JalviZaRestClient>
    {
        private string AccessToken { get; set; }

        public JalviZaRestClient() : base()
        {
            // Null values are left out when serializing, and JSON members with no matching
            // property are skipped instead of failing deserialization. Dates use the
            // day/month/year pattern.
            jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateFormatString = "dd/MM/yyyy",
            };
            
            BaseUrl = JalviZaConstants.RestApiRoot;
        }

        #region Downloads

        public async Task DownloadSponsorImage(ProcedureCase procedureCase, CancellationToken token)
        {
            var fileName = procedureCase.CreateSponsorLogoLocalFileName();
            
            string dirPath = procedureCase.GetSponsorLogoDownloadLocation();
            string fullPath = Path.Combine(dirPath, fileName);

            // The relative path is stored on the model before the download runs, so it is already
            // set if the download is cancelled or fails.
            procedureCase.SponsorLogoFileLocalPath = Path.Combine(procedureCase.GetSponsorLogoDownloadRelativePath(), fileName);
            
            string downloadAction = string.Format(JalviZaConstants.RestProcedureCaseSponsorLogoImagePath, procedureCase.ID.ToString());

            await Download(dirPath, fullPath, downloadAction, token);
        }

        public async Task DownloadImage(ProcedureCase procedureCase, Image image, CancellationToken token)
        {
            var fileName = image.CreateLocalFileName();

            string dirPath = procedureCase.GetImageDownloadLocation();
            string fullPath = Path.Combine(dirPath, fileName);

            // As with the sponsor logo, the relative path is assigned before the file is fetched.
            image.FileRelativePath = Path.Combine(procedureCase.GetImageDownloadRelativePath(), fileName);

            string downloadAction = string.Format(JalviZaConstants.RestImagePath, image.ID.ToString());

            await Download(dirPath, fullPath, downloadAction, token);
        }

        public async Task DownloadVideo(ProcedureCase procedureCase, ProcedureStepVideo video, CancellationToken token)
        {
            string dirPath = procedureCase.GetVideoDownloadLocation(video.ProcedureStepID);
            // The target file comes from the video model's own absolute path rather than being
            // built from dirPath here.
            string fullPath = video.VideoFileAbsolutePath;

            Debug.Log("DownloadVideo");
            
            Debug.Log("dirPath: " + dirPath);
            Debug.Log("fullPath: " + fullPath);
            Debug.Log("video.VideoFileLocalPath: " + video.VideoFileLocalPath);
            
            // The link endpoint is filled with the step ID, camera viewpoint ID, resolution ID and
            // the case's download token.
            string getDownloadLinkAction = string.Format(JalviZaConstants.RestProcedureCaseGetDownloadLinkPath, video.ProcedureStepID.ToString(), video.CameraViewpointID.ToString(), video.VideoResolutionID.ToString(), procedureCase.DownloadToken);
            var result = await Get<ProcedureCaseDownloadLinkDTO>(getDownloadLinkAction);
            if (result != null)
            {
                // The returned link is passed on unchanged as the download action.
                string downloadAction = result.Data.Downloadlink;
                await Download(dirPath, fullPath, downloadAction, token);
            }
        }

        private async Task Download(string dirPath, string fullPath, string downloadAction, CancellationToken token)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists. If it throws, the
                // message goes to the console and the download is still attempted.
                Directory.CreateDirectory(dirPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            
            await DownloadFile(downloadAction, fullPath, token);
        }
        #endregion
    }
}
