/*
 * Registers an Android system service with Autofac under its .NET type. Each resolution gets the
 * Activity from the container and asks it for the service by name, yielding null when the returned
 * object is not a TService.
 */
using Autofac;
using Gallelio.InspectR.Extensions.IoC;
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Object = Java.Lang.Object;

namespace Gallelio.InspectR.Droid.Extensions
{
    public static class IoCExtensions
    {
        public static void RegisterAndroidService<TService>(this ContainerBuilder builder, string serviceName)
            where TService: class
        {
            TService ResolveAndroidService(IComponentContext context) =>
                context.Resolve<Activity>()
                .GetSystemService(serviceName) as TService;

            builder.Register(ResolveAndroidService);
        }

    }
}
