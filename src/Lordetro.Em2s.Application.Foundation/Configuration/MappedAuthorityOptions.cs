/*
 * Registers binding of the "Identity" configuration section to MappedAuthoritySettings, whose list
 * holds MappedAuthority pairs of origin and authority URIs. It also registers
 * IdentityAuthorityResolver as the implementation of IIdentityAuthorityResolver.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Application.Foundation.Hosting;

namespace Lordetro.Em2s.Application.Foundation.Configuration;

public class MappedAuthority
{
    /// <summary>
    /// The parameterless constructor lets the configuration binder create instances before setting
    /// properties.
    /// </summary>
    public MappedAuthority() { }

    public MappedAuthority(Uri origin, Uri authority)
    {
        Origin    = origin;
        Authority = authority;
    }
    public Uri Origin    { get; set; }
    public Uri Authority { get; set; }
}

public static class MappedAuthorityExtensions
{
    public static IServiceCollection AddMappedAuthoritySettings(this IServiceCollection services, IConfiguration configuration)
    {
        // Binding goes through the options system, so the section is read when the options are
        // requested, not at registration.
        services.Configure<MappedAuthoritySettings>(configuration.GetSection(MappedAuthoritySettings.Key));
        // Transient lifetime gives every resolution a new resolver instance.
        services.AddTransient<IIdentityAuthorityResolver, IdentityAuthorityResolver>();
        return services;
    }
}
