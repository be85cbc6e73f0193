// Stand-in for Realm (not served here): Realms.Schema, which only records the default types.
using System;
using System.Collections.Generic;

namespace Realms.Schema
{
    public class RealmSchema
    {
        internal static readonly HashSet<Type> DefaultTypes = new HashSet<Type>();

        public static void AddDefaultTypes(IEnumerable<Type> types)
        {
            lock (DefaultTypes)
            {
                DefaultTypes.UnionWith(types);
            }
        }
    }

    /// <summary>Named by a using alias in RealmModuleInitializer; nothing reads it.</summary>
    public class ObjectSchema
    {
    }
}
