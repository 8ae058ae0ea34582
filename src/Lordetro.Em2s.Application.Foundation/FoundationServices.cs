/*
 * Declares small types and registration hooks across several foundation namespaces. Several of the
 * extension methods return the context, configuration or service collection they were given
 * unchanged, which keeps fluent startup chains intact. AddUserManagement registers an in-memory
 * user settings service as a singleton. The tree node identifiers are fixed values.
 */
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime.Configuration;
using Lordetro.Em2s.Application.Foundation.Infrastructure;
using Lordetro.Em2s.Application.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Foundation.Compute
{
    public interface IComputeDispatcherSessionFactory;

    public class ComputeDispatcherSessionFactory : IComputeDispatcherSessionFactory;

    public static class ComputeExtensions
    {
        /// <summary>
        /// Returns the same context instance, so it can sit in a chain of
        /// RuntimeInitializationContext calls without changing anything.
        /// </summary>
        public static RuntimeInitializationContext RegisterComputeMethodsToSchedule(this RuntimeInitializationContext context) => context;
    }
}

namespace Lordetro.Em2s.Application.Foundation.Core
{
    public static class CoreEntitiesConfigurationTreeNodes
    {
        /// <summary>
        /// These are literal GUIDs, not Guid.NewGuid. Nodes given these ids through
        /// NodeContainerNodeBuilder.WithId therefore keep the same id across restarts. Each static
        /// property is initialized once per process.
        /// </summary>
        public static Guid SystemId { get; } = new("5b0a3c52-7e1f-4f0a-9a43-7c2f1e0d6a11");
        public static Guid ConnectorsId { get; } = new("c4d8e2a1-3b6f-4d9e-8f27-1a5c9e3b7d22");
    }
}

namespace Lordetro.Em2s.Application.Foundation.Core.Configuration
{
    public static class ConfigurationDefaultValueExtensions
    {
        public static RuntimeInitializationContext AddConfigurationDefaultValueProcessorMechanism(this RuntimeInitializationContext context) => context;
    }
}

namespace Lordetro.Em2s.Application.Foundation.DataScience
{
    public interface IModelRunnerClientFactory;

    public class ModelRunnerClientFactory : IModelRunnerClientFactory;
}

namespace Lordetro.Em2s.Application.Foundation.Hierarchy
{
    public class StatelessHierarchyService(IHierarchyService hierarchyService) : IHierarchyService;
}

namespace Lordetro.Em2s.Application.Foundation.Hosting
{
    public interface IIdentityAuthorityResolver
    {
        Uri GetAuthority(HttpRequest request);
    }
}

namespace Lordetro.Em2s.Application.Foundation.Infrastructure
{
    public class DatabaseInfrastructureConfiguration;

    public static class DatabaseInfrastructureExtensions
    {
        /// <summary>
        /// Ignores both arguments and returns a new, empty DatabaseInfrastructureConfiguration, so
        /// two calls give two distinct instances.
        /// </summary>
        public static DatabaseInfrastructureConfiguration ConfigureDatabaseInfrastructure(this Em2sRuntimeOptions options, InfrastructureInitializationContext context) => new();
    }
}

namespace Lordetro.Em2s.Application.Foundation.Infrastructure.TimeSeries
{
    public static class TimeSeriesInfrastructureExtensions
    {
        /// <summary>
        /// Returns the instance it was given, so it can follow ConfigureDatabaseInfrastructure in a
        /// chain.
        /// </summary>
        public static DatabaseInfrastructureConfiguration ConfigureTimeSeriesRepositoryInfrastructure(this DatabaseInfrastructureConfiguration configuration, DatabaseType databaseType) => configuration;
    }
}

namespace Lordetro.Em2s.Application.Foundation.MessageArea
{
    public class MessageAreaHub : Hub;

    public static class MessageAreaExtensions
    {
        public static IServiceCollection AddMessageArea(this IServiceCollection services) => services;
    }
}

namespace Lordetro.Em2s.Application.Foundation.Monitoring.Acquisition
{
    public static class AcquisitionExtensions
    {
        public static IServiceCollection AddAcquisition(this IServiceCollection services) => services;
    }
}

namespace Lordetro.Em2s.Application.Foundation.Runtime
{
    public static class RuntimeNamespace;
}

namespace Lordetro.Em2s.Application.Foundation.UserManagement
{
    public static class UserManagementExtensions
    {
        /// <summary>
        /// Registered as a singleton, so one InMemoryUserSettingsService instance serves the whole
        /// process. AddSingleton returns the collection, which keeps the method chainable.
        /// </summary>
        public static IServiceCollection AddUserManagement(this IServiceCollection services, IConfiguration configuration) =>
            services.AddSingleton<IUserSettingsService, InMemoryUserSettingsService>();

        public static RuntimeInitializationContext RegisterUserManagementAuditLogs(this RuntimeInitializationContext context) => context;
    }
}
