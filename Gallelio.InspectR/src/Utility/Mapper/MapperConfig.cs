/*
 * Answers lookups over finished mapping rules: which destination type a source maps to, which
 * converter turns one type into another, and which transformer fills a destination from a source.
 * Missing entries yield null, except converters, which fall back to returning the value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Utility.Mapper
{
    public class MapperConfig
    {
        public MapperConfig(
            IDictionary<Type, Type> typeMap,
            IDictionary<(Type From, Type To), Func<IMapper, object, object>> converters,
            IDictionary<(Type From, Type To), Action<IMapper, object, object>> transformers)
        {
            Transformers = transformers;
            // The type map and converters are copied into new dictionaries, so later changes to
            // the passed ones do not reach this config; transformers are kept as given.
            TypeMap = new Dictionary<Type, Type>(typeMap);
            Converters =
                new Dictionary<(Type From, Type To), Func<IMapper, object, object>>(converters);
        }

        public IReadOnlyDictionary<Type, Type> TypeMap { get; }
        public IReadOnlyDictionary<(Type From, Type To), Func<IMapper, object, object>> Converters { get; }
        public IDictionary<(Type From, Type To), Action<IMapper, object, object>> Transformers { get; }

        public bool CanMap(Type type) => TypeMap.ContainsKey(type);
        public bool CanConvert(Type from, Type to) => Converters.ContainsKey((from, to));
        public bool ShouldTransform(Type from, Type to) => Transformers.ContainsKey((from, to));

        /// <summary>
        /// Returns null for an unmapped type, so a caller can test the result instead of calling
        /// CanMap first.
        /// </summary>
        public Type GetMappedType(Type type)
            => TypeMap.TryGetValue(type, out var result) ? result : null;

        /// <summary>
        /// With no registered converter the value comes back unchanged: GetConverter(typeof(int),
        /// typeof(int))(m, 5) returns 5.
        /// </summary>
        public Func<IMapper, object, object> GetConverter(Type from, Type to) =>
            Converters.TryGetValue((from, to), out var result) ? result : ((_, x) => x);

        /// <summary>
        /// Null when no transformer is registered for the pair.
        /// </summary>
        public Action<IMapper, object, object> GetTransformer(Type from, Type to) =>
            Transformers.TryGetValue((from, to), out var result) ? result : null;
    }
}
