/*
 * Registers IOptions<TOptions> with Autofac. Each resolution builds a new TOptions, binds the
 * configuration chosen by the provider function into it, and wraps the result. The configuration
 * comes from the resolved AppSettingsService, so AppSettingsService must also be registered.
 */
using System;
using Autofac;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Gallelio.InspectR.Services;

namespace Gallelio.InspectR.Extensions.IoC
{
    public static class OptionsExtensions
    {
        public static void Configure<TOptions>(this ContainerBuilder module, Func<IConfiguration, IConfiguration> configurationProvider)
            where TOptions : class, new()
        {
            // The lambda runs at resolution time, not at registration time, so the configuration
            // is read only when the options are first needed.
            module.Register(
                    context =>
                    {
                        var config = context.Resolve<AppSettingsService>().Configuration;
                        var section = configurationProvider(config);

                        var options = new TOptions();
                        section.Bind(options);

                        return new OptionsWrapper<TOptions>(options);
                    }
                )
                .As<IOptions<TOptions>>();
        }

        /// <summary>
        /// Shorthand that selects the named section of the configuration.
        /// </summary>
        public static void Configure<TOptions>(this ContainerBuilder module, string sectionName)
            where TOptions : class, new() =>
            module.Configure<TOptions>(
                config => config.GetSection(sectionName)
            );
    }
}
