using SQLite;
using Newtonsoft.Json;

namespace JaltaTra.BusinessLayer.Models
{
    public class CameraViewpoint : EllaBex.SQLite.IBusinessEntity
    {
        public enum CameraType
        {
            Video2d,
            Video360
        }

        #region Attributes Getter/Setters
        /// <summary>
        /// Not auto-incremented: the ID is the server's and matches ProcedureStepVideo.CameraViewpointID.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }

        public string Name { get; set; }

        [JsonProperty("camera_type")]
        public CameraType MyCameraType { get; set; }
        #endregion
    }
}
