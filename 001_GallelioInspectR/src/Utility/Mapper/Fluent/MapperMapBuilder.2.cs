using Gallelio.InspectR.Services.Abstract;
using Realms;
using System;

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
        /// Stays null unless a derived builder assigns it, because this class never sets it.
        /// </summary>
        public Action<IMapper, object, object> Transformer { get; protected set; }

    }
}
