// Stand-in for Realm (not served here): Realms.Exceptions.
using System;

namespace Realms.Exceptions
{
    public class RealmException : Exception
    {
        public RealmException(string message) : base(message)
        {
        }
    }

    /// <summary>Thrown by Add(obj, update: false) when an object with the same primary key is stored.</summary>
    public class RealmDuplicatePrimaryKeyValueException : RealmException
    {
        public RealmDuplicatePrimaryKeyValueException(string message) : base(message)
        {
        }
    }
}
