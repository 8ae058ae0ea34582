// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Configuration namespace (not available as a package).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace FendaVia.Em2s.Configuration;

public class ConfigurationOptions
{
    public ConfigurationCacheOptions CacheOptions { get; set; } = new();
    public bool MultiUsersConfiguration { get; set; }
}

public class ConfigurationCacheOptions
{
    public bool EnableCache { get; set; }
    public bool Shared { get; set; }
}

public class MultiUserConfigurationOptions { public bool Enabled { get; set; } }

public class ObjectCriteria { public ICollection<Type> Types { get; } = new List<Type>(); }

public interface IConfigurationRepository : IDisposable { IEnumerable<object> Get(ObjectCriteria criteria); }
public interface IConfigurationRepositoriesFactory { IConfigurationRepository CreateConfigurationRepositoryFromCurrentVersion(); }

// In-memory stand-in for the engine's database-backed configuration repository.
public class ConfigurationRepositoriesFactory : IConfigurationRepositoriesFactory
{
    public List<object> Objects { get; } = new();

    public IConfigurationRepository CreateConfigurationRepositoryFromCurrentVersion() => new ConfigurationRepository(Objects.ToList());

    sealed class ConfigurationRepository(IReadOnlyList<object> objects) : IConfigurationRepository
    {
        public IEnumerable<object> Get(ObjectCriteria criteria)
            => objects.Where(o => criteria.Types.Any(t => t.IsInstanceOfType(o))).ToList();

        public void Dispose() { }
    }
}

public class ConfigurationApplicationConfiguration
{
    readonly List<Type> singletonEntityTypes = new();
    public void RegisterSingletonEntity(Type type) => singletonEntityTypes.Add(type);
}

public static class ConfigurationCacheExtensions
{
    public static IServiceCollection AddConfigurationRepositoryCache(this IServiceCollection services, bool shared) => services;
}

public class ConfigurationCacheHealthCheck : IHealthCheck
{
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        => Task.FromResult(HealthCheckResult.Healthy());
}

public interface IConfigurationApplication { }
public interface IAutoConfigurationEntitySavingContextFactory { }
public class AutoConfigurationEntitySavingContextFactory : IAutoConfigurationEntitySavingContextFactory { }
public interface IConfigurationRepositoryEntityCreationContextFactory { }
public class ConfigurationRepositoryEntityCreationContextFactory : IConfigurationRepositoryEntityCreationContextFactory { }
public interface IConfigurationRepositoryEntitySavingContextFactory { }
public class ConfigurationRepositoryEntitySavingContextFactory : IConfigurationRepositoryEntitySavingContextFactory { }
public interface IConfigurationUserIdentityProvider { }
public class StatelessConfigurationUserIdentityProvider : IConfigurationUserIdentityProvider { }
public interface IScopedConfigurationUserIdentityProvider { }
public class StatelessScopedConfigurationUserIdentityProvider : IScopedConfigurationUserIdentityProvider { }
public class DefaultConfigurationUserIdentityProvider : IConfigurationUserIdentityProvider, IScopedConfigurationUserIdentityProvider { }
public class RuntimeConfigurationUserIdentityProvider : IConfigurationUserIdentityProvider, IScopedConfigurationUserIdentityProvider { }
public interface IConfigurationUserScope { }
public class ConfigurationUserScope : IConfigurationUserScope { }
public interface IScopedConfigurationUserScope { }
public class ScopedConfigurationUserScope : IScopedConfigurationUserScope { }
public interface IConfigurationVersionManager { }
public class ConfigurationVersionManager : IConfigurationVersionManager { }
public interface IRootServiceProvider { }
public class RootServiceProvider : IRootServiceProvider { }
public class ConfigurationVersionCache { }
public class ConfigurationVersionRuntimeService { }
