/*
 * Lets a map step take an action given the mapper, source and destination, then continue.
 */
using System;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Utility.Mapper.Fluent
{
    public interface IMapBuilder<TSource, TDestination> : IMapOrConvertOrBuild
    {
        IMapOrConvertOrBuild Using(Action<IMapper, TSource, TDestination> transformer);
    }
}
