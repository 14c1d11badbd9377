using System;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Utility.Mapper.Fluent
{
    /// <summary>
    /// Typed step that stores a conversion as an untyped delegate for MapperConfig.
    /// </summary>
    public class MapperConverterBuilder<TSource, TDestination> : MapperConverterBuilder, IConvertBuilter<TSource, TDestination>
    {
        internal MapperConverterBuilder(MapperConfigBuilder parent)
            : base(parent)
        {
        }

        public IMapOrConvertOrBuild With(Func<IMapper, TSource, TDestination> converter)
        {
            // The cast throws InvalidCastException if the value passed at map time is not a
            // TSource.
            Converter = (mapper, from) => converter(mapper, (TSource)from);

            return parent;
        }
    }
}
