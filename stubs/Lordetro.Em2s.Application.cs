// Stand-in for the EM2S platform's application building blocks (Lordetro.Em2s.Application): module contracts, runtime initialization context and event bus options.
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Foundation.Alarms;
using Lordetro.Em2s.Bus;
using MassTransit;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using OpenTelemetry.Metrics;
using OpenTelemetry.Trace;

namespace Lordetro.Em2s.Application;

public interface IRuntimeModule
{
    void Initialize(RuntimeInitializationContext context);
    void ConfigurePipeline(ApplicationPipelineConfigurationContext context);
    void InitializeInfrastructure(InfrastructureInitializationContext context);
}

public interface IRabbitMqBusSetupModule
{
    void Setup(IRabbitMqBusFactoryConfigurator configurator);
}

public class RuntimeInitializationContext(IServiceCollection services, IConfiguration configuration)
{
    public IServiceCollection Services { get; } = services;
    public IConfiguration Configuration { get; } = configuration;
    public RuntimeInitializationFeatures Features => new(this);
    public List<Action<RuntimeAlarmManagerOptions>> ConfigureAlarmActions { get; } = [];
    public List<Type> InternalEventHandlersTypes { get; } = [];
    public List<Type> ExternalEventHandlersTypes { get; } = [];
    public List<Action<MeterProviderBuilder>> ConfigureMetricsActions { get; } = [];
    public List<Action<TracerProviderBuilder>> ConfigureTracesActions { get; } = [];
    public List<Type> ObjectsType { get; } = [];
    public List<Type> SingletonEntityTypes { get; } = [];
    public List<object> AttachedProperties { get; } = [];
    public List<object> AttachedEntities { get; } = [];
    public List<object> AttachedScalarTimeSeries { get; } = [];

    public RuntimeInitializationContext IfFeatureIsEnabled(Enum feature, Action action)
    {
        if (Configuration.IsFeatureEnabled(feature.ToString()))
        {
            action();
        }
        return this;
    }

    public void RegisterStartupTask<T>() where T : class, IStartupTask => Services.AddTransient<IStartupTask, T>();
}

public class RuntimeInitializationFeatures(RuntimeInitializationContext context)
{
    public RuntimeInitializationContext Context { get; } = context;
}

public class RuntimeVersionStartedContext(System.IServiceProvider serviceProvider)
{
    public System.IServiceProvider ServiceProvider { get; } = serviceProvider;
}

public class ApplicationPipelineConfigurationContext(IApplicationBuilder applicationBuilder, IHostEnvironment environment)
{
    public IApplicationBuilder ApplicationBuilder { get; } = applicationBuilder;
}

public enum DatabaseType { SqlServer, Postgres }

public class InfrastructureInitializationContext(IServiceCollection services, IConfiguration configuration, string connectionString, DatabaseType type, Action<DbContextOptionsBuilder> configureDbContext)
{
    public DatabaseType Type { get; } = type;
}

public static class DatabaseConfigurationExtensions
{
    public static DatabaseType GetDatabaseType(this IConfiguration configuration) => configuration.GetValue("DatabaseType", DatabaseType.SqlServer);

    public static DbContextOptionsBuilder UsePostgreSql(this DbContextOptionsBuilder builder, string connectionString) => builder.UseNpgsql(connectionString);
}

public class RabbitMqOptions
{
    public bool Enabled { get; set; }
    public string Host { get; set; } = "localhost";
    public string VirtualHost { get; set; } = "/";
    public string Username { get; set; } = "guest";
    public string Password { get; set; } = "guest";
}

public class TransportSetup
{
    internal RabbitMqOptions RabbitMqOptions { get; private set; }
    internal List<Action<IRabbitMqBusFactoryConfigurator, IBusRegistrationContext>> RabbitMqSetups { get; } = [];

    public void UseRabbitMq(RabbitMqOptions options) => RabbitMqOptions = options;

    public void UseRabbitMq(Action<IRabbitMqBusFactoryConfigurator, IBusRegistrationContext> configure, bool append) => RabbitMqSetups.Add(configure);
}

public class Em2sEventBusOptions(IServiceCollection services)
{
    internal TransportSetup Transport { get; } = new();

    public void SetupTransport(Action<TransportSetup> setup) => setup(Transport);

    public void UseInternalBusForAllEvents() { }

    public void AddInternalEventHandler(Type handlerType)
    {
        foreach (var contract in handlerType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IInternalEventHandler<>)))
        {
            services.TryAddEnumerable(ServiceDescriptor.Transient(contract, handlerType));
        }
    }

    public void AddEventHandler(Type handlerType) => AddInternalEventHandler(handlerType);
}

public static class Em2sEventBusServiceCollectionExtensions
{
    public static IServiceCollection AddEm2sEventBus(this IServiceCollection services, Action<Em2sEventBusOptions> configure)
    {
        var options = new Em2sEventBusOptions(services);
        configure(options);
        services.TryAddSingleton<IInternalEventPublisher, InternalEventPublisher>();

        var rabbitMq = options.Transport.RabbitMqOptions;
        if (rabbitMq != null)
        {
            services.AddMassTransit(bus => bus.UsingRabbitMq((context, configurator) =>
            {
                configurator.Host(rabbitMq.Host, rabbitMq.VirtualHost, host =>
                {
                    host.Username(rabbitMq.Username);
                    host.Password(rabbitMq.Password);
                });
                options.Transport.RabbitMqSetups.ForEach(setup => setup(configurator, context));
                configurator.ConfigureEndpoints(context);
            }));
        }
        return services;
    }
}

public interface IApplicationContext { }
public interface IScopedApplicationContext { }
public interface IVersionedApplicationContext { }
public class ApplicationContext : IApplicationContext { }
public class ScopedApplicationContext : IScopedApplicationContext { }
public class VersionedApplicationContext : IVersionedApplicationContext { }
