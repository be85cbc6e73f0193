// Stand-in for Realm (not served here): the attributes the entities put on their classes and properties.
using System;

namespace Realms
{
    /// <summary>Marks the property that is the object's primary key.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>Marks a property that is not stored.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoredAttribute : Attribute
    {
    }

    /// <summary>Linker hint; has no effect here.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool AllMembers;

        public bool Conditional;

        public PreserveAttribute()
        {
        }

        public PreserveAttribute(bool allMembers, bool conditional)
        {
            AllMembers = allMembers;
            Conditional = conditional;
        }
    }

    /// <summary>
    /// The project's own column attribute (not Realm's); PrimaryKey = true makes the property the
    /// primary key, as [PrimaryKey] does.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RealmPropertyAttribute : Attribute
    {
        public string PropertyName { get; set; }

        public bool PrimaryKey { get; set; }
    }
}
