/*
 * A fluent mapping step that accepts a converter from TSource to TDestination.
 */
using System;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Utility.Mapper.Fluent
{
    public interface IConvertBuilter<TSource, TDestination>
    {
        IMapOrConvertOrBuild With(Func<IMapper, TSource, TDestination> converter);
    }
}
