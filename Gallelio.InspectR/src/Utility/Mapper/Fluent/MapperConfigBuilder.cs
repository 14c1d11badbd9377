/*
 * Collects type mappings and converters through a fluent chain and packs them into a MapperConfig.
 * Map records a source-to-destination pair and returns a map builder whose Using sets an optional
 * transformer. Convert records a converter builder whose With sets the conversion delegate. Both
 * builders hand control back to this object, so calls can be chained in any order. Build reads the
 * delegates the builders hold at the moment it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Utility.Mapper.Fluent
{
    public class MapperConfigBuilder : IMapOrConvertOrBuild
    {
        /// <summary>
        /// Keyed by source type alone, so each source maps to at most one destination.
        /// </summary>
        private readonly Dictionary<Type, Type> typeMap;
        /// <summary>
        /// Converter builders by type pair; their Converter is read only when Build runs.
        /// </summary>
        private readonly Dictionary<(Type From, Type To), MapperConverterBuilder> converterMap;
        /// <summary>
        /// Map builders by type pair; a builder whose Using was never called stays here with a null
        /// Transformer.
        /// </summary>
        private readonly Dictionary<(Type From, Type To), MapperMapBuilder> transformerMap;

        public MapperConfigBuilder()
        {
            typeMap = new Dictionary<Type, Type>();
            converterMap = new Dictionary<(Type From, Type To), MapperConverterBuilder>();
            transformerMap = new Dictionary<(Type From, Type To), MapperMapBuilder>();
        }

        public MapperConfig Build()
        {
            var transformers = new Dictionary<(Type From, Type To), Action<IMapper, object, object>>();
            // Pairs mapped without Using are skipped here, so they appear in the type map but get
            // no transformer entry.
            foreach (var (conversion, builder) in transformerMap)
            {
                if (builder.Transformer != null)
                {
                    transformers.Add(conversion, builder.Transformer);
                }
            }

            return new MapperConfig(
                typeMap,
                converterMap.ToDictionary(p => p.Key, p => p.Value.Converter),
                transformers);
        }

        public IMapBuilder<TSource, TDestination> Map<TSource, TDestination>()
        {
            // The check comes before either dictionary is touched, so a rejected call leaves the
            // builder unchanged. Because the key is the source alone, Map<A, B>() followed by
            // Map<A, C>() also throws.
            if (typeMap.ContainsKey(typeof(TSource)))
            {
                throw new InvalidOperationException(
                    $"Type \"{typeof(TSource).FullName}\" cannot have multiple mapped type definitions");
            }

            var builder = new MapperMapBuilder<TSource, TDestination>(this);
            var typeConversion = (typeof(TSource), typeof(TDestination));

            typeMap.Add(typeof(TSource), typeof(TDestination));
            transformerMap.Add(typeConversion, builder);

            return builder;
        }

        public IConvertBuilter<TSource, TDestination> Convert<TSource, TDestination>()
        {
            var simpleConversion = (typeof(TSource), typeof(TDestination));
            // Duplicates are judged by the whole pair, so one source type may have converters to
            // several destinations.
            if (converterMap.ContainsKey(simpleConversion))
            {
                throw new InvalidOperationException(
                    $"Cannot define multiple converters for the same type conversion ({typeof(TSource).FullName} to {typeof(TDestination).FullName})");
            }

            var converter = new MapperConverterBuilder<TSource, TDestination>(this);

            converterMap.Add(simpleConversion, converter);

            return converter;
        }
    }
}
