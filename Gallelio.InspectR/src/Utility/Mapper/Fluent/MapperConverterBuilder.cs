/*
 * Holds a conversion delegate for one type pair. The generic subclass takes a typed function from
 * the fluent chain and stores it as an object-based delegate that the mapper can call without
 * knowing the types.
 */
using System;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Utility.Mapper.Fluent
{
    public class MapperConverterBuilder
    {
        protected readonly MapperConfigBuilder parent;

        protected MapperConverterBuilder(MapperConfigBuilder parent)
        {
            this.parent = parent;
        }

        public Func<IMapper, object, object> Converter { get; protected set; }
    }

    public class MapperConverterBuilder<TSource, TDestination> : MapperConverterBuilder, IConvertBuilter<TSource, TDestination>
    {
        internal MapperConverterBuilder(MapperConfigBuilder parent)
            : base(parent)
        {
        }

        public IMapOrConvertOrBuild With(Func<IMapper, TSource, TDestination> converter)
        {
            // The cast throws InvalidCastException when the value passed in is not a TSource.
            Converter = (mapper, from) => converter(mapper, (TSource)from);

            // Returning the parent lets the chain go on with Map, Convert or Build.
            return parent;
        }
    }
}
