/*
 * Builds instances of a requested type from a source object by reflection, recursing through
 * properties and collections. The public Map tries cases in this order: null, identical type
 * returned as is, enumerables rebuilt element by element as a List or array, Nullable unwrapped,
 * then simple values via a configured converter or Convert.ChangeType. Anything else is a complex
 * object, created by Dependency.Inject, filled property by property by the private Map, then
 * passed to an optional transformer. MapperConfig decides which source types may be mapped as
 * objects, and supplies converters and transformers keyed by source/destination type pair.
 */
using System;
using System.Linq;
using System.Reflection;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility.Mapper;
using IEnumerable = System.Collections.IEnumerable;
using IList = System.Collections.IList;

namespace Gallelio.InspectR.Services
{
    public class Mapper : IMapper
    {
        private readonly MapperConfig config;

        public Mapper(MapperConfig config)
        {
            this.config = config;
        }

        public TDestination Map<TDestination>(object source, Action<TDestination> postMapAction = null)
        {
            // A null result for a value-type TDestination throws on unboxing; a result of another
            // type throws InvalidCastException.
            var result = (TDestination)Map(source, typeof(TDestination));
            if (postMapAction != null)
            {
                postMapAction(result);
            }
            return result;
        }

        public object Map(object source, Type destinationType)
        {
            // Null maps to null for any destination, even a value type.
            if (ReferenceEquals(source, null))
            {
                return null;
            }

            var sourceType = source.GetType();
            // Returns the same instance, not a copy, so a mutable source (for example a
            // List<string> mapped to List<string>) is shared with the caller.
            if (sourceType == destinationType)
            {
                return source;
            }

            // A string is IEnumerable too. It only enters this branch when the destination is a
            // generic enumerable; otherwise it falls through to the value checks.
            if (source is IEnumerable sourceEnumerable)
            {
                // An interface does not list itself among its interfaces, so the destination type
                // is looked at too.
                if (destinationType.GetInterfaces().Append(destinationType).Any(i => i.IsConstructedGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>)))
                {
                    // Single throws if the destination implements IEnumerable<T> for more than one
                    // T.
                    var destinationElementType = destinationType
                        .GetInterfaces()
                        .Append(destinationType)
                        .Single(i => i.IsConstructedGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>))
                        .GenericTypeArguments
                        .First();

                    // Any enumerable destination is filled as a List<T>, and an array destination
                    // gets it as an array; a destination type that neither fits fails at the cast.
                    var destinationList = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(destinationElementType));

                    // Each element is mapped recursively, so a null element becomes a null entry.
                    foreach (var element in sourceEnumerable)
                    {
                        destinationList.Add(Map(element, destinationElementType));
                    }

                    // Example: List<int> {1, 2} mapped to long[]. Each int goes through ChangeType
                    // (absent a converter) into a List<long>, which is then copied into a new
                    // long[2].
                    if (destinationType.IsArray)
                    {
                        var destinationArray = Array.CreateInstance(destinationElementType, destinationList.Count);
                        destinationList.CopyTo(destinationArray, 0);
                        return destinationArray;
                    }

                    return destinationList;
                }
            }

            if (destinationType.IsGenericType && destinationType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // For int?, the value is mapped as int; the boxed int then satisfies the nullable
                // destination.
                return Map(source, destinationType.GenericTypeArguments[0]);
            }

            if (IsValueMapped(sourceType) && IsValueMapped(destinationType))
            {
                if (config.CanConvert(sourceType, destinationType))
                {
                    // A configured converter takes priority over Convert.ChangeType for the pair.
                    return config.GetConverter(sourceType, destinationType)(this, source);
                }
                else
                {
                    // Throws for pairs ChangeType cannot handle, such as Guid to int.
                    return Convert.ChangeType(source, destinationType);
                }
            }

            // Rejects sources whose type code is not Object, and source types not registered for
            // mapping. For example, an enum mapped to int reaches here (enums are not
            // value-mapped), reports its underlying type code, and throws.
            if (Convert.GetTypeCode(source) != TypeCode.Object || !config.CanMap(sourceType))
            {
                throw new NotSupportedException($"Mapping from type \"{sourceType}\" to type \"{destinationType}\" is not supported");
            }

            // The destination instance comes from the dependency container, so the destination
            // type must be resolvable there.
            var target = Dependency.Inject(destinationType);

            // Properties are copied before the transformer runs, so a transformer can adjust or
            // override copied values.
            Map(source, target);

            if (config.ShouldTransform(sourceType, destinationType))
            {
                config.GetTransformer(sourceType, destinationType)(this, source, target);
            }

            return target;
        }

        /// <summary>
        /// Matches public instance properties by name only. Destination properties without a source
        /// counterpart keep whatever Dependency.Inject gave them.
        /// </summary>
        private void Map(object source, object destination)
        {
            if (ReferenceEquals(destination, null))
            {
                throw new InvalidOperationException("Destination object must not be null");
            }

            var sourceType = source.GetType();
            var destinationType = destination.GetType();

            foreach (var sourceProperty in sourceType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var destinationProperty = destinationType.GetProperty(sourceProperty.Name, BindingFlags.Public | BindingFlags.Instance);

                if (destinationProperty == null)
                {
                    continue;
                }

                // Indexers are skipped because GetValue would need index arguments; write-only
                // properties are skipped too.
                if (!sourceProperty.CanRead || sourceProperty.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                var sourceValue = sourceProperty.GetValue(source);

                if (destinationProperty.CanWrite)
                {
                    // Destination value has a writable property that we can set

                    try
                    {
                        // Failures are wrapped with both property names, so a nested failure
                        // yields a chain of inner exceptions tracing the property path.
                        var destinationValue = Map(sourceValue, destinationProperty.PropertyType);
                        destinationProperty.SetValue(destination, destinationValue);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"Exception while mapping property \"{sourceProperty.Name}\" on type \"{sourceType.FullName}\" to property \"{destinationProperty.Name}\" on type \"{destinationType.FullName}\"", ex);
                    }
                }
                else
                {
                    // Destination value is an array or list that doesn't have a writable property, but is mutable, and so can be cleared and populated with new items
                    var destinationPropertyValue = destinationProperty.GetValue(destination);

                    // A null or non-enumerable source value leaves the read-only destination
                    // untouched.
                    if (!(sourceValue is IEnumerable sourceEnumerable))
                    {
                        continue;
                    }

                    // The destination's current value must be a non-null IList; otherwise the
                    // property is left as is.
                    if (!(destinationPropertyValue is IList destinationList))
                    {
                        continue;
                    }

                    // Single throws unless the list implements exactly one IList<T>; a non-generic
                    // list has none.
                    var destinationListElementType = destinationPropertyValue
                        .GetType()
                        .GetInterfaces()
                        .Single(i => i.IsConstructedGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))
                        .GenericTypeArguments
                        .First();

                    // Cleared first, so the list ends up holding only the mapped source elements.
                    destinationList.Clear();
                    foreach (var element in sourceEnumerable)
                    {
                        destinationList.Add(Map(element, destinationListElementType));
                    }
                }
            }
        }

        /// <summary>
        /// True for primitives (int, bool, double, char and the like) plus the listed structs and
        /// string. Enums and Nullable types are not included.
        /// </summary>
        private bool IsValueMapped(Type type)
        {
            if (type.IsPrimitive)
            {
                return true;
            }

            if (type == typeof(DateTime)
                || type == typeof(DateTimeOffset)
                || type == typeof(TimeSpan)
                || type == typeof(Guid)
                || type == typeof(decimal)
                || type == typeof(string))
            {
                return true;
            }

            return false;
        }
    }
}
