/*
 * Autofac module that wires up the shared services: API consumers, auth, logging, mapping, Realm
 * storage and repositories, plus option classes bound to named configuration sections. Types
 * without SingleInstance use Autofac's default lifetime, so each resolve builds a new instance.
 * The SingleInstance types are shared across the container and keep their state for its lifetime.
 */
using Autofac;
using Gallelio.InspectR.Extensions.IoC;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.BackgroundTasks;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.Services.Logging;
using Gallelio.InspectR.Services.Network;
using Gallelio.InspectR.Utility.Mapper;

namespace Gallelio.InspectR.IoC {
    public class CommonModule : Module {
        protected override void Load(ContainerBuilder builder) {
            builder.RegisterType<ApiConsumer>();
            builder.RegisterType<AppPreferencesService>();
            builder.RegisterType<AppSettingsService>().SingleInstance();
            builder.RegisterType<AuthStorage>().SingleInstance();
            builder.RegisterType<AuthorizedHttpClientHandler>();
            builder.RegisterType<AppErrorHandler>().SingleInstance();
            builder.RegisterType<BackgroundTasksService>().SingleInstance();
            builder.RegisterType<FileLogService>();
            builder.RegisterType<FileSystemService>();
            builder.RegisterType<HapticsService>();
            builder.RegisterType<HelpAndSupportService>();
            // ILogService is a single MultiLogService built from the native and file loggers. The
            // FileLogService it holds is therefore resolved only once here, even though
            // FileLogService itself is registered per dependency.
            builder.Register(context => {
                INativeLogService nativeLogger = context.Resolve<INativeLogService>();
                FileLogService fileLogger = context.Resolve<FileLogService>();
                return new MultiLogService(nativeLogger, fileLogger);
            }).As<ILogService>().SingleInstance();

            //Mapper
            builder.Register(_ => MapperUtil.BuildConfig());
            // IMapper is shared as one Mapper instance for the whole container.
            builder.RegisterType<Services.Mapper>().As<IMapper>().SingleInstance();

            //Repositories
            builder.RegisterType<RealmProvider>().SingleInstance();

            //Services
            builder.RegisterType<PermissionsService>();
            builder.RegisterType<PhotoService>();
            // SessionService is a singleton, so every consumer gets the same instance.
            builder.RegisterType<SessionService>().SingleInstance();

            //API
            builder.RegisterType<AuthApi>();
            builder.RegisterType<GeneralApi>();
            builder.RegisterType<LoggingApi>();
            builder.RegisterType<OrdersApi>();
            builder.RegisterType<PhotosApi>();

            //Realm Repositories
            builder.RegisterType<OrdersRepository>();
            builder.RegisterType<PhotosRepository>();

            //Options
            builder.Configure<ApiOptions>("Api");
            builder.Configure<DataOptions>("Data");
            builder.Configure<GeneralOptions>("General");
            builder.Configure<RealmOptions>("Realm");
        }
    }
}
