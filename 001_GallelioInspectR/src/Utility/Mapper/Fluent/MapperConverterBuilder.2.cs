using Gallelio.InspectR.Services.Abstract;
using System;

namespace Gallelio.InspectR.Utility.Mapper.Fluent
{
    public class MapperConverterBuilder
    {
        protected readonly MapperConfigBuilder parent;

        /// <summary>
        /// Protected, so only derived builders create one, and they must assign Converter.
        /// </summary>
        protected MapperConverterBuilder(MapperConfigBuilder parent)
        {
            this.parent = parent;
        }

        public Func<IMapper, object, object> Converter { get; protected set; }
    }
}
