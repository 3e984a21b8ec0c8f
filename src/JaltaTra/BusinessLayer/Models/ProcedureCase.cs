/*
 * Stores one recorded procedure case as a SQLite row, filled from JSON through the Newtonsoft
 * property names, with cascading links to its steps, video resolutions and camera viewpoints. It
 * also tracks the download of the case's files. StartDownload sets the download flags, stamps the
 * UTC start time, counts the step videos and collects the step images still missing.
 * GetNextVideoDownload, GetTotalDownloadProgress and DownloadedAll then read the per-video
 * IsDownloaded flags, and FinishDownload closes the download. Every file lives under the data root
 * in logos/, images/ and videos/ folders keyed by ProcedureID and ID, and DeleteFiles removes
 * those folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using UnityEngine;
using EllaBex.Storage;
using Newtonsoft.Json;
using System.IO;
using TeldeVik.Helpers;

namespace JaltaTra.BusinessLayer.Models
{
    public class ProcedureCase : EllaBex.SQLite.IBusinessEntity
    {
        #region Constructors
        public ProcedureCase()
        {
        }
        #endregion

        #region Attributes Getter/Setters
        /// <summary>
        /// Before insert this is 0, so local file names and download folders built from it would
        /// contain 0 rather than the stored ID.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Forms the first folder level of every logo, image and video path built below.
        /// </summary>
        [JsonProperty("procedure_id"), ForeignKey(typeof(Procedure))]
        public int ProcedureID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        [JsonProperty("recording_location")]
        public string RecordingLocation { get; set; }

        [JsonProperty("recording_date")]
        public DateTime RecordingDate { get; set; }

        [JsonProperty("surgeon")]
        public string Surgeon { get; set; }

        [JsonProperty("subject_gender")]
        public string SubjectGender { get; set; }

        [JsonProperty("subject_age")]
        public int SubjectAge { get; set; }

        [JsonProperty("level_of_difficulty")]
        public int LevelOfDifficulty { get; set; }

        [JsonProperty("type_of_pathology")]
        public string TypeOfPathology { get; set; }

        [JsonProperty("sponsor_name")]
        public string SponsorName { get; set; }

        [JsonProperty("sponsor_logo_file_name")]
        public string SponsorLogoFileName { get; set; }

        [JsonProperty("sponsor_logo_file_size")]
        public uint SponsorLogoFileSize { get; set; }

        /// <summary>
        /// Relative to the data root folder; HasSponsorLogo treats null or empty as no logo.
        /// </summary>
        public string SponsorLogoFileLocalPath { get; set; }

        [Ignore]
        // combined path: data root folder + SponsorLogoFileLocalPath
        public string SponsorLogoFileAbsolutePath
        {
            get
            {
                // Only Path.Combine sits in the try, so a null or invalid local path yields an
                // empty string, while a failure in GetDataRootFolder still propagates.
                string root = JalviZaDownloadHelper.GetDataRootFolder();
                try
                {
                    return System.IO.Path.Combine(root, SponsorLogoFileLocalPath);
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Wether all related logo files are downloaded succesfully
        /// </summary>
        public bool IsLogoDownloaded { get; set; }

        /// <summary>
        /// Not a column and has no relationship attribute, so it holds a value only when code
        /// assigns it.
        /// </summary>
        [Ignore]
        public Procedure Procedure { get; set; }

        /// <summary>
        /// Linked through the ProcedureCaseVideoResolution join rows; cascading operations also
        /// read and write these links.
        /// </summary>
        [JsonProperty("video_resolutions"), ManyToMany(typeof(ProcedureCaseVideoResolution), CascadeOperations = CascadeOperation.All)]
        public List<VideoResolution> VideoResolutions { get; set; }

        /// <summary>
        /// Matched to ProcedureStep.ProcedureCaseID; every counting and download method below walks
        /// this list, so it must be loaded first or they throw.
        /// </summary>
        [JsonProperty("steps"), OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ProcedureStep> Steps { get; set; }

        [JsonProperty("viewpoints"), ManyToMany(typeof(ProcedureCaseViewpoint), CascadeOperations = CascadeOperation.All)]
        public List<CameraViewpoint> CameraViewpoints { get; set; }

        /// <summary>
        /// Read from JSON but not stored; HasDownloadsLeft is true only for values above 0.
        /// </summary>
        [JsonProperty("downloadsLeft"), Ignore()]
        public float DownloadsLeft { get; set; }

        // Wether this procedure is currently in the proces of being downloaded
        public bool IsDownloading { get; set; }
        // Wether this procedure file are all downloaded
        public bool IsDownloaded { get; set; }
        // Download start date in UTC timestamp
        public DateTime DownloadStartDateUTC { get; set; }
        // Download finished date in UTC timestamp
        public DateTime DownloadFinishedDateUTC { get; set; }
        // Download process token, to track this download with the backend on whether it succeeded
        public string DownloadToken { get; set; }

        /// <summary>
        /// Amount of images to be downloaded, might be 0, but also might not all be downloaded and should be downloaded before noting the download is succesful
        /// Create by <see cref="CheckImagesToDownload"/>
        /// </summary>
        [Ignore]
        public List<Image> ImagesToDownload { get; private set; }

        /// <summary>
        /// Not stored; CheckAmountDownloaded recomputes both counters from the step videos'
        /// IsDownloaded flags.
        /// </summary>
        [Ignore]
        public int AmountToDownload { get; set; }

        [Ignore]
        public int AmountDownloaded { get; set; }
        #endregion
        #region Behaviour
        public CameraViewpoint GetCameraViewpoint(int id)
        {
            // Returns null when no viewpoint has this ID.
            return CameraViewpoints.Find(x => x.ID == id);
        }

        public VideoResolution GetVideoResolution(int id)
        {
            return VideoResolutions.Find(x => x.ID == id);
        }

        // Assumes 1 smallest resolution
        public VideoResolution GetThumbnailResolution()
        {
            // An empty list throws here. The comparison is strict, so ties keep the earlier entry:
            // widths 1920, 640, 640 return the first 640.
            VideoResolution smallestResolution = VideoResolutions[0];
            foreach (VideoResolution vr in VideoResolutions)
            {
                if (vr.HorizontalResolution < smallestResolution.HorizontalResolution)
                    smallestResolution = vr;
            }

            return smallestResolution;
        }

        public VideoResolution GetFullResolution()
        {
            // Same scan as the thumbnail pick but for the widest resolution; widths 640, 1920
            // return 1920.
            VideoResolution largestResolution = VideoResolutions[0];
            foreach (VideoResolution vr in VideoResolutions)
            {
                if (vr.HorizontalResolution > largestResolution.HorizontalResolution)
                    largestResolution = vr;
            }

            return largestResolution;
        }

        public string CreateSponsorLogoLocalFileName()
        {
            // ID 12 and file name logo.png give 12_logo.png.
            return ID.ToString() + "_" + SponsorLogoFileName;
        }

        public string GetSponsorLogoDownloadLocation()
        {
            string downloadPath = GetSponsorLogoDownloadRelativePath();
            return Path.Combine(JalviZaDownloadHelper.GetDataRootFolder(), downloadPath);
        }

        public string GetSponsorLogoDownloadRelativePath()
        {
            // ProcedureID 3 and ID 12 give logos/3/12; DeleteFiles builds the same string itself,
            // so both must change together.
            return string.Format("logos/{0}/{1}", ProcedureID.ToString(), this.ID.ToString());
        }

        public bool HasDownloadedSponsorLogoFile(string relativePath, string absolutePath, uint fileLength)
        {
            // Uses only the arguments passed in, not this case's own logo fields.
            return JalviZaDownloadHelper.HasDownloadedFile(relativePath, absolutePath, fileLength);
        }

        public bool HasSponsorLogo()
        {
            return string.IsNullOrEmpty(this.SponsorLogoFileLocalPath) == false;
        }

        public Sprite GetSponsorLogoSprite()
        {
            // If the absolute path could not be built, an empty path is passed to the loader.
            PGFileStorage storage = SingletonGameObject<PGFileStorage>.Instance;
            return storage.LoadSprite(SponsorLogoFileAbsolutePath);
        }

        public string GetImageDownloadLocation()
        {
            string downloadPath = GetImageDownloadRelativePath();
            return Path.Combine(JalviZaDownloadHelper.GetDataRootFolder(), downloadPath);
        }

        public string GetImageDownloadRelativePath()
        {
            // ProcedureID 3 and ID 12 give images/3/12; DeleteFiles repeats this format.
            return string.Format("images/{0}/{1}", ProcedureID.ToString(), this.ID.ToString());
        }
        #endregion
        #region Download Functions
        /// <summary>
        /// Calculate total images to download for this procedure
        /// </summary>
        public void CheckImagesToDownload()
        {
            // A new list replaces the old one on each call. Steps without an image, or whose image
            // is already flagged downloaded, are left out.
            ImagesToDownload = new List<Image>();
            foreach (ProcedureStep step in Steps)
            {
                Image image = step.Image;
                if (image == null || image.IsDownloaded)
                    continue;

                ImagesToDownload.Add(image);
            }
            Console.WriteLine("CheckImagesToDownload done");
        }

        public bool HasDownloadsLeft()
        {
            return DownloadsLeft > 0;
        }

        public void StartDownload()
        {
            // Set IsDownloading to true, and start date to current time
            IsDownloading = true;
            // Cleared so a case finished earlier counts as incomplete until FinishDownload runs
            // again.
            IsDownloaded = false;

            // DateTime saved as utc
            DownloadStartDateUTC = DateTime.UtcNow;

            // Recomputing the counters and the image list here makes later progress queries start
            // from the steps' current flags.
            CheckAmountDownloaded();
            CheckImagesToDownload();
        }

        public void FinishDownload()
        {
            // Only flips the flags; it checks no files and does not set DownloadFinishedDateUTC.
            IsDownloading = false;
            IsDownloaded = true;
        }

        public bool DownloadedAll()
        {
            // Counts step videos only, not images; with no videos both counters are 0 and this
            // returns true.
            CheckAmountDownloaded();
            return AmountDownloaded == AmountToDownload;
        }

        public float GetTotalDownloadProgress()
        {
            CheckAmountDownloaded();
            // The float cast avoids integer division: 3 of 4 videos gives 0.75, not 0. With no
            // videos this is 0/0, which gives NaN.
            return (float)AmountDownloaded / AmountToDownload;
        }

        public void CheckAmountDownloaded()
        {
            // Reset first so repeated calls do not add to earlier totals. Unlike CheckAllFiles,
            // this does not skip steps whose video list is null.
            AmountToDownload = 0;
            AmountDownloaded = 0;
            foreach (ProcedureStep step in Steps)
            {
                foreach (ProcedureStepVideo stepVideo in step.ProcedureStepVideos)
                {
                    AmountToDownload++;
                    // Relies on the stored flag, not on a check of the file on disk.
                    if (stepVideo.IsDownloaded)
                        AmountDownloaded++;
                }
            }
        }

        /// <summary>
        /// Gets a video from a step whose file hasn't been downloaded yet
        /// </summary>
        public ProcedureStepVideo GetNextVideoDownload()
        {
            // Returns the first unflagged video in step order, then video order, or null once
            // every video is flagged downloaded.
            foreach (ProcedureStep step in Steps)
            {
                foreach (ProcedureStepVideo video in step.ProcedureStepVideos)
                {
                    if (!video.IsDownloaded)
                        return video;
                }
            }
            return null;
        }

        public string GetVideoDownloadLocation(int stepId)
        {
            string downloadPath = GetVideoDownloadLocationRelativePath(stepId);
            return Path.Combine(JalviZaDownloadHelper.GetDataRootFolder(), downloadPath);
        }

        public string GetVideoDownloadLocationRelativePath(int stepId)
        {
            // ProcedureID 3, ID 12 and step 7 give videos/3/12/7; DeleteFiles removes videos/3/12
            // and with it every step folder.
            return string.Format("videos/{0}/{1}/{2}", ProcedureID.ToString(), this.ID.ToString(), stepId.ToString());
        }

        public bool CheckAllFiles()
        {
            // Checks each file on disk through HasDownloadedFile rather than the IsDownloaded
            // flag, and keeps looping after the first missing file. With no steps the result is
            // true.
            bool allFilesDownloaded = true;
            foreach (ProcedureStep step in Steps)
            {
                if (step.ProcedureStepVideos == null)
                    continue;

                foreach (ProcedureStepVideo v in step.ProcedureStepVideos)
                {
                    if (!v.HasDownloadedFile())
                    {
                        allFilesDownloaded = false;
                    }
                }
            }
            return allFilesDownloaded;
        }

        // Delete all files in the folder of this procedure
        public void DeleteFiles()
        {
            string appPersistentDataUrl = JalviZaDownloadHelper.GetDataRootFolder();
            // These three formats repeat the relative-path methods above and must stay in step
            // with them.
            string logoDownloadPath = string.Format("logos/{0}/{1}", ProcedureID.ToString(), this.ID.ToString());
            string imageDownloadPath = string.Format("images/{0}/{1}", ProcedureID.ToString(), this.ID.ToString());
            string videoDownloadPath = string.Format("videos/{0}/{1}", ProcedureID.ToString(), this.ID.ToString());

            string logoFilePath = Path.Combine(appPersistentDataUrl, logoDownloadPath);
            string imageFilePath = Path.Combine(appPersistentDataUrl, imageDownloadPath);
            string videoFilePath = Path.Combine(appPersistentDataUrl, videoDownloadPath);

            // The Exists check avoids a DirectoryNotFoundException, and the recursive delete also
            // removes nested step folders.
            if (Directory.Exists(logoFilePath))
            {
                Directory.Delete(logoFilePath, true);
            }

            if (Directory.Exists(imageFilePath))
            {
                Directory.Delete(imageFilePath, true);
            }

            if (Directory.Exists(videoFilePath))
            {
                Directory.Delete(videoFilePath, true);
            }
        }
        #endregion
    }
}
