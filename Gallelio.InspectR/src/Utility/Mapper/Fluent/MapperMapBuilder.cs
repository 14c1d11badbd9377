/*
 * Holds the optional transformer for one mapped type pair. The non-generic base lets
 * MapperConfigBuilder keep builders of any type arguments in one dictionary. The generic subclass
 * sets the transformer through Using and forwards Map, Convert and Build to the parent, so the
 * chain can continue without Using.
 */
using System;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Utility.Mapper.Fluent
{
    public class MapperMapBuilder
    {
        protected readonly MapperConfigBuilder parent;

        public MapperMapBuilder(MapperConfigBuilder parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Stays null until Using is called, and Build leaves null transformers out.
        /// </summary>
        public Action<IMapper, object, object> Transformer { get; protected set; }

    }

    public class MapperMapBuilder<TSource, TDestination> : MapperMapBuilder, IMapBuilder<TSource, TDestination>, IMapOrConvertOrBuild
    {
        public MapperMapBuilder(MapperConfigBuilder parent)
            : base(parent)
        {
        }

        public IMapOrConvertOrBuild Using(Action<IMapper, TSource, TDestination> transformer)
        {
            // A second Using call replaces the earlier transformer. The casts throw if the objects
            // passed at mapping time are not of the declared types.
            Transformer = (mapper, source, destination) => transformer(mapper, (TSource)source, (TDestination)destination);

            return parent;
        }

        public IMapBuilder<OSource, ODestination> Map<OSource, ODestination>() => parent.Map<OSource, ODestination>();
        public IConvertBuilter<OSource, ODestination> Convert<OSource, ODestination>() => parent.Convert<OSource, ODestination>();
        public MapperConfig Build() => parent.Build();
    }
}
