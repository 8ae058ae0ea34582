// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Runtime namespace (not available as a package).
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;
using Lordetro.Em2s.Application;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using IConfigurationApplication = FendaVia.Em2s.Configuration.IConfigurationApplication;

namespace FendaVia.Em2s.Runtime;

public enum RuntimeStatus { Stopped, Starting, Started, Stopping, Faulted }
public enum RuntimeMode { Normal, Minimal }

public interface IEm2sRuntime { RuntimeStatus Status { get; set; } }
public interface IEm2sRuntimeInternal : IEm2sRuntime { }
public class Em2sRuntime : IEm2sRuntimeInternal { public RuntimeStatus Status { get; set; } }
public class StatelessRuntime : IEm2sRuntime { public RuntimeStatus Status { get; set; } }

public interface IStartupTask
{
    string Name { get; }
    bool RethrowException { get; }
    Task ExecuteAsync(CancellationToken cancellationToken = default);
}

public class RegisteredModule(string name, IRuntimeModule instance)
{
    public string Name { get; } = name;
    public IRuntimeModule Instance { get; } = instance;
}

public class ModuleRegistry
{
    readonly List<RegisteredModule> modules = new();
    public IReadOnlyCollection<RegisteredModule> Modules => modules;
    public void Add(RegisteredModule module) => modules.Add(module);
}

public class RegisteredModules(IEnumerable<RegisteredModule> modules) : IEnumerable<RegisteredModule>
{
    readonly RegisteredModule[] modules = modules.ToArray();
    public IEnumerator<RegisteredModule> GetEnumerator() => ((IEnumerable<RegisteredModule>)modules).GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Em2sHostedService(IEm2sRuntime runtime, System.IServiceProvider serviceProvider, RegisteredModules modules, ILogger<Em2sHostedService> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        runtime.Status = RuntimeStatus.Starting;

        foreach (var task in serviceProvider.GetServices<IStartupTask>())
        {
            logger.LogInformation("Running startup task {StartupTaskName}", task.Name);
            try
            {
                await task.ExecuteAsync(cancellationToken);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Startup task {StartupTaskName} failed", task.Name);
                if (task.RethrowException)
                {
                    runtime.Status = RuntimeStatus.Faulted;
                    throw;
                }
            }
        }

        foreach (var module in modules.Select(m => m.Instance).OfType<ModuleBase>())
        {
            try
            {
                using var scope = serviceProvider.CreateScope();
                module.VersionStarted(new RuntimeVersionStartedContext(scope.ServiceProvider));
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Module {ModuleType} failed when the version started", module.GetType().FullName);
                runtime.Status = RuntimeStatus.Faulted;
                throw;
            }
        }

        runtime.Status = RuntimeStatus.Started;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        runtime.Status = RuntimeStatus.Stopping;
        runtime.Status = RuntimeStatus.Stopped;
        return Task.CompletedTask;
    }
}

public class Em2sRuntimeHealthCheck(IEm2sRuntime runtime) : IHealthCheck
{
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        var status = runtime.Status;
        var description = $"EM2S runtime is {status}";
        return Task.FromResult(status switch
        {
            RuntimeStatus.Started => HealthCheckResult.Healthy(description),
            RuntimeStatus.Faulted => HealthCheckResult.Unhealthy(description),
            _ => HealthCheckResult.Degraded(description),
        });
    }
}

public static class RuntimeModeServiceProviderExtensions
{
    public static RuntimeMode GetRuntimeMode(this System.IServiceProvider serviceProvider)
    {
        var value = serviceProvider.GetService<IConfiguration>()?["Em2s:Mode"];
        return Enum.TryParse<RuntimeMode>(value, ignoreCase: true, out var mode) && Enum.IsDefined(mode) ? mode : RuntimeMode.Normal;
    }
}

public class NotSupportedInMinimalModeException(string message) : Exception(message);

public class SiteApplication(Guid id, string name, TimeZoneInfo timeZoneInfo)
{
    public Guid Id { get; } = id;
    public string Name { get; } = name;
    public TimeZoneInfo TimeZoneInfo { get; } = timeZoneInfo;
}

public class RuntimeExecutionContext
{
    public static IExecutionContext NullContext { get; } = new NullExecutionContext();
    sealed class NullExecutionContext : IExecutionContext { }
}

public interface IEntityExtensionService { }
public class RuntimeEntityExtensionService : IEntityExtensionService
{
    public void RegisterAttachedProperties(IEnumerable<object> attachedProperties) { }
    public void RegisterAttachedEntities(IEnumerable<object> attachedEntities) { }
    public void RegisterAttachedScalarTimeSeries(IEnumerable<object> attachedScalarTimeSeries) { }
}

public class RuntimeEntityStoreOptions { public IEnumerable<Type> EntityTypesToLoad { get; set; } }

public interface IRuntimeApplicationInformation { }
public interface IRuntimeEntityStore : IEntityStore { }
public class RuntimeEntityStore : IRuntimeEntityStore { }
public class StatelessEntityStore : IEntityStore { }
public interface IRuntimeVersionManager { }
public class RuntimeVersionManager : IRuntimeVersionManager { }
public class StatelessRuntimeVersionManager : IRuntimeVersionManager { }
public class DgmlOptions { }
public class RuntimeTimeSeriesForecastDataManager { }
public class RuntimeTimeSeriesManager { }
public class RuntimeConfigurationApplication : IConfigurationApplication { }
public class RuntimeExecutionApplication : IConfigurationApplication, IMetadataApplication, ISiteApplicationInstance, IExecutionApplication, IApplication { }
public class RuntimeExecutionApplicationServiceManager : IExecutionApplicationServiceManager { }
