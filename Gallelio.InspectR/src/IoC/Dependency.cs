using System;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace Gallelio.InspectR.IoC {
    /**
     * This is here for two reasons to assist with testability:
     * 1. To allow Autofac to resolve all instances within an object's hierarchy
     * 2. To avoid and remove Xamarin.Forms.DependencyService
     *
     * Reference: https://autofaccn.readthedocs.io/en/latest/register/injection.html
     */
    public static class Dependency {
        /// <summary>
        /// Must run before any other member here; until then RootScope and CoreServiceProvider are
        /// null and every call throws.
        /// </summary>
        internal static void Initialize(ILifetimeScope rootScope) {
            RootScope = rootScope;
            CoreServiceProvider = new AutofacServiceProvider(rootScope);
        }

        private static ILifetimeScope RootScope { get; set; }
        private static IServiceProvider CoreServiceProvider { get; set; }

        /// <summary>
        /// Resolves a registered service from the root scope; the type itself must be registered.
        /// </summary>
        public static T For<T>() {
            return RootScope.Resolve<T>();
        }

        /// <summary>
        /// Builds an instance of a type that need not be registered, filling constructor parameters
        /// from the container.
        /// </summary>
        public static object Inject(Type type) {
            return ActivatorUtilities.CreateInstance(CoreServiceProvider, type);
        }

        public static T Inject<T>() {
            return ActivatorUtilities.CreateInstance<T>(CoreServiceProvider);
        }
    }
}
