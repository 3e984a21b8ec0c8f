/*
 * Stores a specialty and its procedures. ID is not auto-incremented, so it must be set before
 * insert.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions;
using SQLiteNetExtensions.Attributes;

namespace JaltaTra.BusinessLayer.Models
{
    public class Specialty : EllaBex.SQLite.IBusinessEntity
    {
        #region Constructors
        public Specialty()
        {
        }
        #endregion

        #region Attributes Getter/Setters
        [PrimaryKey]
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// CascadeOperation.None means cascading reads, inserts and deletes of a specialty leave
        /// its procedures untouched.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.None)]
        public List<Procedure> Procedures { get; set; }
        #endregion
    }
}
