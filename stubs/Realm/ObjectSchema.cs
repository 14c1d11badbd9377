// Part of the Realm stand-in (no counterpart in the package's API): what a model class stores, read once by reflection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Realms
{
    internal sealed class ObjectSchema
    {
        private static readonly ConcurrentDictionary<Type, ObjectSchema> Schemas = new ConcurrentDictionary<Type, ObjectSchema>();

        private ObjectSchema(Type type)
        {
            var woven = type.GetCustomAttribute<WovenAttribute>();
            if (woven != null)
                Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.Type, true);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            PrimaryKey = properties.SingleOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute)));
            if (Helper != null)
                return;
            Scalars = properties.Where(p => p.CanRead && p.SetMethod?.IsPublic == true && !p.IsDefined(typeof(IgnoredAttribute))).ToArray();
            Lists = properties
                .Where(p => p.SetMethod == null && p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(IList<>))
                .Select(p => (p.Name, BackingField(p), p.PropertyType.GetGenericArguments()[0]))
                .Where(l => l.Item2 != null).ToArray();
            Backlinks = properties
                .Where(p => p.IsDefined(typeof(BacklinkAttribute)))
                .Select(p => (BackingField(p), p.PropertyType.GetGenericArguments()[0], p.GetCustomAttribute<BacklinkAttribute>().Property))
                .Where(b => b.Item1 != null).ToArray();
        }

        public static ObjectSchema For(Type type) => Schemas.GetOrAdd(type, t => new ObjectSchema(t));

        /// <summary>Only woven models have one; it copies the object into its row.</summary>
        public IRealmObjectHelper Helper { get; }

        public PropertyInfo PrimaryKey { get; }

        /// <summary>A plain model's stored properties (settable, not ignored), links included.</summary>
        public PropertyInfo[] Scalars { get; } = new PropertyInfo[0];

        /// <summary>A plain model's get-only list properties, which the stand-in fills.</summary>
        public (string Name, FieldInfo Field, Type ItemType)[] Lists { get; } = new (string, FieldInfo, Type)[0];

        /// <summary>A plain model's get-only backlink properties.</summary>
        public (FieldInfo Field, Type ItemType, string Source)[] Backlinks { get; } = new (FieldInfo, Type, string)[0];

        private static FieldInfo BackingField(PropertyInfo property) =>
            property.DeclaringType.GetField($"<{property.Name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
    }
}
