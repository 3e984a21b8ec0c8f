/*
 * Join row behind ProcedureCase.VideoResolutions, pairing one case ID with one video resolution ID
 * for the many-to-many link.
 */
using SQLiteNetExtensions.Attributes;

namespace JaltaTra.BusinessLayer.Models
{
    public class ProcedureCaseVideoResolution
    {
        #region Attributes Getter/Setters
        [ForeignKey(typeof(ProcedureCase))]
        public int ProcedureCaseID { get; set; }

        [ForeignKey(typeof(VideoResolution))]
        public int VideoResolutionID { get; set; }
        #endregion
    }
}
