// Stand-in for SQLiteNetExtensions (package not served): the relationship attributes the data models carry.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1 << 1,
        CascadeInsert = 1 << 2,
        CascadeDelete = 1 << 3,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }
        public Type ForeignType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        protected RelationshipAttribute(string foreignKey, string inverseForeignKey, string inverseProperty)
        {
            ForeignKey = foreignKey;
            InverseForeignKey = inverseForeignKey;
            InverseProperty = inverseProperty;
        }
        public string ForeignKey { get; }
        public string InverseForeignKey { get; }
        public string InverseProperty { get; }
        /// <summary>
        /// Unlike the library's relationship attributes, this one has no ReadOnly property.
        /// </summary>
        public virtual CascadeOperation CascadeOperations { get; set; }
    }

    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null, string inverseProperty = null)
            : base(null, inverseForeignKey, inverseProperty) { }
    }

    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null, string inverseProperty = null)
            : base(foreignKey, null, inverseProperty) { }
    }
}
