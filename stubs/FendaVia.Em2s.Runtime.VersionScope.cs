// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Runtime.VersionScope namespace (not available as a package).
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime.VersionScope;

public interface IRuntimeCurrentVersionManager { long? GetCurrentVersion(); }
public class RuntimeCurrentVersionManager : IRuntimeCurrentVersionManager { public long? GetCurrentVersion() => null; }
public interface IRuntimeEntityStoreManager { IEntityStore GetEntityStore(long version); }
public class RuntimeEntityStoreManager : IRuntimeEntityStoreManager { public IEntityStore GetEntityStore(long version) => null; }
public interface IRuntimeExecutionContextManager { IExecutionContext GetExecutionContext(long version); }
public class RuntimeExecutionContextManager : IRuntimeExecutionContextManager { public IExecutionContext GetExecutionContext(long version) => null; }
public interface IRuntimeScopeDisposer { }
public class RuntimeScopeDisposer : IRuntimeScopeDisposer { }
public interface IRuntimeVersionedServiceManager { }
public class RuntimeVersionedServiceManager : IRuntimeVersionedServiceManager { }

public static class VersionedServiceCollectionExtensions
{
    public static IServiceCollection AddVersioned<TService, TImplementation>(this IServiceCollection services)
        where TService : class where TImplementation : class, TService
        => services.AddScoped<TService, TImplementation>();

    public static IServiceCollection AddVersioned<TService>(this IServiceCollection services) where TService : class
        => services.AddScoped<TService>();
}
