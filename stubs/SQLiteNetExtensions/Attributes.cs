// Working replacement for SQLiteNetExtensions (not its code): the relationship attributes. Each
// relationship is ignored by sqlite-net itself and handled by the extensions in this folder.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete,
    }

    /// <summary>The property holds the primary key of a row of ForeignType.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }
        public Type ForeignType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
        public bool Reads => (CascadeOperations & CascadeOperation.CascadeRead) != 0;
        public bool Inserts => (CascadeOperations & CascadeOperation.CascadeInsert) != 0;
        public bool Deletes => (CascadeOperations & CascadeOperation.CascadeDelete) != 0;
    }

    /// <summary>A list of the rows whose foreign key points at this one.</summary>
    public class OneToManyAttribute : RelationshipAttribute { }

    /// <summary>One row, by this row's foreign key to it, or else by its foreign key to this one.</summary>
    public class OneToOneAttribute : RelationshipAttribute { }

    /// <summary>A list of rows joined to this one by the rows of an intermediate (link) table.</summary>
    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType) { IntermediateType = intermediateType; }
        public Type IntermediateType { get; }
    }
}
