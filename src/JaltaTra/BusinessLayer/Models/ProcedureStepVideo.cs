using System;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;

namespace JaltaTra.BusinessLayer.Models
{
    /// <summary>
    /// One video file for a step, for a single camera viewpoint and a single resolution.
    /// </summary>
    public class ProcedureStepVideo : EllaBex.SQLite.IBusinessEntity
    {
        #region Constructors
        public ProcedureStepVideo()
        {
        }
        #endregion

        #region Attributes Getter/Setters
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [JsonProperty("procedure_step_id")]
        [ForeignKey(typeof(ProcedureStep))]
        public int ProcedureStepID { get; set; }

        [JsonProperty("video_file_name")]
        public string VideoFileName { get; set; }

        [JsonProperty("video_file_extension")]
        public string VideoFileExtension { get; set; }

        [JsonProperty("video_file_path")]
        public string VideoFilePath { get; set; }

        [JsonProperty("video_file_size")]
        public uint VideoFileSize { get; set; }

        [JsonProperty("initial_lat")]
        public float InitialLat { get; set; }

        [JsonProperty("initial_lon")]
        public float InitialLon { get; set; }

        public string VideoFileLocalPath { get; set; }

        // combined path: data root folder + VideoFileLocalPath
        public string VideoFileAbsolutePath
        {
            get
            {
                // This has no try/catch, unlike the logo path, so it throws while
                // VideoFileLocalPath is still null, that is, before GenerateFilePath has run.
                return System.IO.Path.Combine(JalviZaDownloadHelper.GetDataRootFolder(), VideoFileLocalPath);
            }
        }

        [JsonProperty("video_resolution_id")]
        public int VideoResolutionID { get; set; }

        /// <summary>
        /// ID of JSON field: "viewpoint_id" <br/> 
        /// </summary>
        [JsonProperty("viewpoint_id")]
        public int CameraViewpointID { get; set; }

        [Ignore]
        public CameraViewpoint CameraViewpoint { get; set; }

        [Ignore]
        public VideoResolution VideoResolution { get; set; }

        /// <summary>
        /// Tracker to see if the file is still downloading or if the file has finished downloading. <br/>
        /// After download is finished and checked <see cref="HasDownloadedFile()"/>, this is automatically set to true
        /// </summary>
        public bool IsDownloaded { get; set; }
        
        /// <summary>
        /// Determines wether it's currently downloading, so that we can resume a download even if it has already started
        /// </summary>
        public bool StartedDownloaded { get; set; }
        #endregion
        #region Behaviour

        public string GetLocalFileName()
        {
            // Each call gives a new GUID, so two calls never return the same name. The extension
            // is always ".mp4", whatever VideoFileExtension says.
            return System.Guid.NewGuid().ToString() + ".mp4";
        }

        public bool HasDownloadedFile()
        {
            string absolutePath = VideoFileAbsolutePath;
            // The check is given the relative path, the absolute path and the expected size in
            // bytes.
            return JalviZaDownloadHelper.HasDownloadedFile(VideoFileLocalPath, absolutePath, VideoFileSize);
        }

        public void GenerateFilePath(ProcedureCase procedureCase)
        {
            // Calling this again replaces the path with a new file name. Any file already at the
            // old path is no longer referenced.
            string localFileName = GetLocalFileName();

            // The result is, for example, "videos/3/12/45/<guid>.mp4". ProcedureStepID supplies
            // the step folder, so DeleteFiles removes it with the case.
            VideoFileLocalPath = System.IO.Path.Combine(
                procedureCase.GetVideoDownloadLocationRelativePath(ProcedureStepID),
                localFileName
            );
        }
        #endregion
    }
}
