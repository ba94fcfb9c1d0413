// Stand-in for the platform database: an in-memory store behind every entity's Repository and Persist().
// Persist keeps a copy of the entity under its unique identifier; the repositories hand out copies of what was kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenlalio.CommonLibrary.Entities
{
    internal static class PlatformDatabase
    {
        private static readonly Dictionary<Type, Dictionary<string, EntityBase>> Tables = new Dictionary<Type, Dictionary<string, EntityBase>>();

        internal static void Save(EntityBase entity)
        {
            lock (Tables)
            {
                Dictionary<string, EntityBase> table;
                if (!Tables.TryGetValue(entity.GetType(), out table))
                {
                    Tables[entity.GetType()] = table = new Dictionary<string, EntityBase>();
                }

                table[entity.UniqueIdentifier] = entity.Copy();
            }
        }

        internal static List<T> Select<T>() where T : EntityBase
        {
            lock (Tables)
            {
                Dictionary<string, EntityBase> table;
                return Tables.TryGetValue(typeof(T), out table) ? table.Values.Select(row => (T)row.Copy()).ToList() : new List<T>();
            }
        }

        internal static T Find<T>(string uniqueIdentifier) where T : EntityBase
        {
            lock (Tables)
            {
                Dictionary<string, EntityBase> table;
                EntityBase row;
                return Tables.TryGetValue(typeof(T), out table) && table.TryGetValue(uniqueIdentifier, out row) ? (T)row.Copy() : null;
            }
        }
    }

    public class EntityRepository<T> where T : EntityBase
    {
        public T GetByUniqueIdentifier(string uniqueIdentifier)
        {
            return PlatformDatabase.Find<T>(uniqueIdentifier);
        }

        public List<T> GetAll()
        {
            return PlatformDatabase.Select<T>();
        }
    }
}
