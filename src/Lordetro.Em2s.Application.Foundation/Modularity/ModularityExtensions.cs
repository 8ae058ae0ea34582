/*
 * Extension methods that register the module service and its options, and run module hooks against
 * the built application. MapEndpointsOnModules and PreConfigureApplicationPipelineOnModules both
 * read the registered ReadOnlyCollection of ApplicationModuleInfo and call one hook on each
 * instance that derives from ModuleBase. GetModuleDefinitions turns a set of types into name/type
 * pairs. It keeps only concrete ModuleBase types that carry exactly one
 * ApplicationModuleAttribute, and it caches each type's attribute lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

[ExcludeFromCodeCoverage]
internal static class ModularityExtensions
{
    public static IServiceCollection AddModularity(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<IModuleService, ModuleService>();
        // A missing "Modularity" section yields a default ModularityOptions, so
        // IOptions<ModularityOptions> can always be resolved.
        var settings = configuration.GetSection("Modularity").Get<ModularityOptions>() ?? new ModularityOptions();
        services.AddSingleton(Options.Create(settings));

        return services;
    }

    public static IEndpointRouteBuilder MapEndpointsOnModules(this IEndpointRouteBuilder builder)
    {
        // GetRequiredService throws if the module collection was not registered. Instances that do
        // not derive from ModuleBase are skipped without error.
        var modules = builder.ServiceProvider.GetRequiredService<ReadOnlyCollection<ApplicationModuleInfo>>()
            .Select(m => m.Instance)
            .OfType<ModuleBase>();

        foreach (var module in modules)
        {
            module.MapEndpoints(builder);
        }

        return builder;
    }

    public static IApplicationBuilder PreConfigureApplicationPipelineOnModules(this IApplicationBuilder builder)
    {
        var modules = builder.ApplicationServices.GetRequiredService<ReadOnlyCollection<ApplicationModuleInfo>>()
            .Select(m => m.Instance)
            .OfType<ModuleBase>();

        foreach (var module in modules)
        {
            module.PreConfigurePipeline(builder);
        }

        return builder;
    }

    public static ModuleDefinition[] GetModuleDefinitions(this IEnumerable<Type> allTypes)
    {
        return GetModulesAttributesInfo(allTypes)
            .Select(m => new ModuleDefinition(GetModuleName(m), m.type))
            .ToArray();
    }

    /// <summary>
    /// Caches the attribute lookup for every type checked, including a null result for types
    /// without the attribute, so reflection runs at most once per type.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, ApplicationModuleAttribute?>
        ApplicationModuleAttributesCache = new();

    private static ApplicationModuleAttribute? GetModuleDefinitionAttribute(this Type type)
    {
        // SingleOrDefault throws InvalidOperationException when a type carries more than one
        // ApplicationModuleAttribute.
        return ApplicationModuleAttributesCache.GetOrAdd(type,
            t => t.GetCustomAttributes<ApplicationModuleAttribute>().SingleOrDefault());
    }

    private static bool IsModule(this Type type)
    {
        return type.GetModuleDefinitionAttribute() is not null;
    }

    private static IEnumerable<(Type type, ApplicationModuleAttribute? attribut)> GetModulesAttributesInfo(
        this IEnumerable<Type> allTypes)
    {
        // Duplicate types are removed first. A type passes only if it derives from ModuleBase,
        // carries the attribute and is not abstract.
        return
            allTypes
                .Distinct()
                .Where(t => typeof(ModuleBase).IsAssignableFrom(t) && t.IsModule() && !t.IsAbstract)
                .Select(t => (type: t, attribut: t.GetModuleDefinitionAttribute()));
    }

    internal static string GetModuleName((Type type, ApplicationModuleAttribute? attribut) m)
    {
        // The null-forgiving operator depends on the filter in GetModulesAttributesInfo, which
        // only yields types that have the attribute. For example, an attribute Name of " " falls
        // back to the type's own Name.
        if (!string.IsNullOrWhiteSpace(m.attribut!.Name))
        {
            return m.attribut.Name;
        }

        return m.type.Name;
    }
}
