namespace Gallelio.InspectR.Utility.Mapper.Fluent
{
    /// <summary>
    /// The steps open after each call of the fluent mapper configuration.
    /// </summary>
    public interface IMapOrConvertOrBuild
    {
        IMapBuilder<TSource, TDestination> Map<TSource, TDestination>();
        IConvertBuilter<TSource, TDestination> Convert<TSource, TDestination>();
        MapperConfig Build();
    }
}
