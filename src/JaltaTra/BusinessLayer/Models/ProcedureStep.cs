/*
 * Stores one step of a procedure case, with an optional image and a list of videos, each tied to a
 * camera viewpoint and a video resolution. GetVideos and GetVideo pick videos by matching the
 * resolution's ID and, for GetVideo, the viewpoint ID.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using UnityEngine;
using Newtonsoft.Json;

namespace JaltaTra.BusinessLayer.Models
{
    public class ProcedureStep : EllaBex.SQLite.IBusinessEntity
    {
        #region Constructors
        public ProcedureStep()
        {
        }
        #endregion

        #region Attributes Getter/Setters
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [JsonProperty("procedure_case_id")]
        [ForeignKey(typeof(ProcedureCase))]
        public int ProcedureCaseID { get; set; }

        [JsonProperty("order_nr")]
        public int OrderNr { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ContentType { get; set; }

        [JsonProperty("image_id")]
        [ForeignKey(typeof(Image))]
        public int ImageId { get; set; }

        /// <summary>
        /// Linked through ImageId; HasImage reports whether it is set, and
        /// ProcedureCase.CheckImagesToDownload skips steps where it is null.
        /// </summary>
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public Image Image { get; set; }

        [JsonProperty("videos"), OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ProcedureStepVideo> ProcedureStepVideos { get; set; }

        /// <summary>
        /// Not stored and not filled in this class.
        /// </summary>
        [Ignore]
        public List<ProcedureStepVideo> ThumbnailVideos { get; set; }

        #endregion
        #region Behaviour
        public string GetTitle()
        {
            // OrderNr is shown one higher, so OrderNr 0 with name Incision reads "Step 1:
            // Incision".
            return string.Format("Step {0}: {1}", (OrderNr + 1).ToString(), Name);
        }

        public bool HasImage()
        {
            return Image != null;
        }

        public List<ProcedureStepVideo> GetVideos(VideoResolution resolution)
        {
            // Returns an empty list when no video matches; a null resolution or a null video list
            // throws.
            return ProcedureStepVideos.FindAll(x => x.VideoResolutionID == resolution.ID);
        }

        public ProcedureStepVideo GetVideo(int viewpointId, VideoResolution resolution)
        {
            // Returns null when no video has both IDs, and the first match if several do.
            return ProcedureStepVideos.Find(x => x.VideoResolutionID == resolution.ID && x.CameraViewpointID == viewpointId);
        }
        #endregion
    }
}
