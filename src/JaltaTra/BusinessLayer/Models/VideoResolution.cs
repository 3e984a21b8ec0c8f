/*
 * Stores one video resolution. ProcedureCase compares HorizontalResolution to pick the narrowest
 * as thumbnail and the widest as full resolution, and step videos match on ID.
 */
using SQLite;
using Newtonsoft.Json;

namespace JaltaTra.BusinessLayer.Models
{
    public class VideoResolution : EllaBex.SQLite.IBusinessEntity
    {
        #region Attributes Getter/Setters
        [PrimaryKey]
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        [JsonProperty("horizontal_resolution")]
        public int HorizontalResolution { get; set; }

        [JsonProperty("vertical_resolution")]
        public int VerticalResolution { get; set; }
        #endregion
    }
}
