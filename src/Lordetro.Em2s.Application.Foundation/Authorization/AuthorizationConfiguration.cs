/*
 * Holds role and profile definitions keyed by name, each with a display name and a permission
 * list, and registers the authorization services. AddRole and AddProfile return the same instance,
 * so calls can be chained. The two middleware classes hand every request straight to the next
 * delegate.
 */
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Foundation.Authorization;

public record AuthorizationEntry(LocalizableString DisplayName, IReadOnlyList<string> Permissions);

public class AuthorizationConfiguration : IAuthorizationConfiguration
{
    public Dictionary<string, AuthorizationEntry> Roles { get; } = [];
    public Dictionary<string, AuthorizationEntry> Profiles { get; } = [];

    public IAuthorizationConfigurationContext AddRole(string name, LocalizableString displayName, params string[] permissions)
    {
        // The indexer assignment means a repeated name replaces the earlier display name and
        // permissions instead of throwing, as Dictionary.Add would.
        Roles[name] = new AuthorizationEntry(displayName, permissions);
        return this;
    }

    public IAuthorizationConfigurationContext AddProfile(string name, LocalizableString displayName, params string[] permissions)
    {
        Profiles[name] = new AuthorizationEntry(displayName, permissions);
        return this;
    }
}

public static class AuthorizationServiceCollectionExtensions
{
    public static IServiceCollection AddAuthorizations(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddAuthorization();
        // Registered as a singleton, so one instance and its two dictionaries are shared by
        // everything that resolves the interface for the life of the container.
        services.AddSingleton<IAuthorizationConfiguration, AuthorizationConfiguration>();
        return services;
    }
}

internal static class AuthorizationResources
{
    internal static string AdministratorRole => "Administrator";
    internal static string UserRole => "User";
    internal static string ConfiguratorRole => "Configurator";
    internal static string ConfigurationViewerRole => "Configuration viewer";
    internal static string ViewerProfile => "Viewer";
    internal static string DataManagerProfile => "Data manager";
    internal static string LocalAdminProfile => "Local administrator";
}

public class UserAuthorizationInfoMiddleware(RequestDelegate next)
{
    /// <summary>
    /// Forwards the request without reading or setting anything on the context.
    /// </summary>
    public Task InvokeAsync(HttpContext context) => next(context);
}

public class CurrentUserProfilesByNodeCacheMiddleware(RequestDelegate next)
{
    public Task InvokeAsync(HttpContext context) => next(context);
}
