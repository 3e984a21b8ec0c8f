/*
 * Join row behind ProcedureCase.CameraViewpoints, pairing one case ID with one camera viewpoint ID
 * and carrying the order number read from JSON order_nr.
 */
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;

namespace JaltaTra.BusinessLayer.Models
{
    public class ProcedureCaseViewpoint
    {
        #region Attributes Getter/Setters
        [ForeignKey(typeof(ProcedureCase))]
        public int ProcedureCaseID { get; set; }

        [ForeignKey(typeof(CameraViewpoint))]
        public int CameraViewpointID { get; set; }

        [JsonProperty("order_nr")]
        public int OrderNr { get; set; }
        #endregion
    }
}
