using SQLite;
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;

namespace JaltaTra.BusinessLayer.Models
{
    public class Procedure : EllaBex.SQLite.IBusinessEntity
    {
        #region Constructors
        public Procedure()
        {
        }
        #endregion

        #region Attributes Getter/Setters
        /// <summary>
        /// Not auto-incremented: the ID is the server's.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        [JsonProperty("specialty_id"), ForeignKey(typeof(Specialty))]
        public int SpecialtyID { get; set; }

        /// <summary>
        /// Comes with the JSON and is stored in its own table, not through this one.
        /// </summary>
        [JsonProperty("specialty"), Ignore]
        public Specialty Specialty { get; set; }
        #endregion
    }
}
