/*
 * Builds the list of module descriptors once and returns the same list on later calls. The list
 * combines three sources: core modules (CoreModule and its attributed dependencies), the modules
 * from every registered IModulesProvider, and the transitive ModuleDependencyAttribute
 * dependencies of the provider modules. Entries are made unique by full type name. Each one is
 * then turned into a descriptor with a live instance, its license-check flag and its version
 * display settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Foundation.Core;
using Lordetro.Em2s.Application.Modularity;
using IServiceProvider = System.IServiceProvider;

namespace Lordetro.Em2s.Application.Foundation.Modularity;

internal class ModuleService : IModuleService
{
    private readonly IEnumerable<IModulesProvider> modulesProviders;
    private readonly IServiceProvider serviceProvider;
    private List<ModuleDescriptor>? modulesDescriptors;

    public ModuleService(IEnumerable<IModulesProvider> modulesProviders, IServiceProvider serviceProvider)
    {
        this.modulesProviders = modulesProviders;
        this.serviceProvider = serviceProvider;
    }

    public IEnumerable<ModuleDescriptor> GetModules()
    {
        if (modulesDescriptors is not null)
        {
            return modulesDescriptors;
        }

        // The cache field is assigned here, before the list is filled, so any later call returns
        // this same field.
        modulesDescriptors = new List<ModuleDescriptor>();

        var coreModules = GetCoreModuleDefinitions();

        var modules = new List<ModuleDefinition>();
        foreach (var moduleProvider in modulesProviders)
        {
            modules.AddRange(moduleProvider.GetModules());
        }

        //Get all dependent dependendent modules
        var allModules = new List<ModuleDefinition>();

        allModules.AddRange(coreModules);
        allModules.AddRange(modules);

        foreach (var module in modules)
        {
            var ignoreLicenseCheckAttribute = module.Type.GetCustomAttribute<IgnoreLicenseCheckAttribute>();
            if (ignoreLicenseCheckAttribute is not null)
            {
                // Marks a provider module exempt from the license check when its type carries
                // IgnoreLicenseCheckAttribute.
                module.IgnoreLicenseCheck = true;
            }

            // Dependencies are named by their plain type name and are always exempt from the
            // license check.
            var dependentModules = GetDependentModules(module.Type)
                .Select(m => new ModuleDefinition(m.Name, m) { IgnoreLicenseCheck = true });
            allModules.AddRange(dependentModules);
        }

        // DistinctBy keeps the first entry for each full name, so the order core, then provider,
        // then dependency decides which definition wins. For example, a module returned by a
        // provider and also listed as a dependency keeps the provider's name and license flag.
        allModules = allModules.DistinctBy(m => m.Type.FullName).ToList();
        modulesDescriptors = allModules.ConvertAll(CreateModuleDescriptor);

        return modulesDescriptors;
    }

    private List<ModuleDefinition> GetCoreModuleDefinitions()
    {
        // Unlike provider dependencies, core dependencies go through GetModuleDefinitions, so any
        // that are abstract or lack ApplicationModuleAttribute are dropped.
        var coreModules = typeof(CoreModule)
            .AsEnumerable()
            .GetModuleDefinitions()
            .ToList();

        var dependentCoreModules =
            coreModules.SelectMany(a => GetDependentModules(a.Type)).GetModuleDefinitions();

        coreModules.AddRange(dependentCoreModules);
        // All core modules and their dependencies are exempt from the license check.
        coreModules.ForEach(i => i.IgnoreLicenseCheck = true);

        // Core modules are made unique by module name here, not by type name.
        return coreModules.DistinctBy(m => m.Name)
            .ToList();
    }

    /// <summary>
    /// Walks dependency attributes depth first and returns every type found at any depth. Repeated
    /// types stay in the result, and callers remove them.
    /// </summary>
    private List<Type> GetDependentModules(Type moduleType)
    {
        var foundModules = new List<Type>();

        var dependentModules = moduleType.GetCustomAttributes<ModuleDependencyAttribute>()
            .Select(m => m.ModuleType)
            .ToList();
        foundModules.AddRange(dependentModules);

        foreach (Type dependentModuleType in dependentModules)
        {
            foundModules.AddRange(GetDependentModules(dependentModuleType));
        }

        return foundModules;
    }

    private ModuleDescriptor CreateModuleDescriptor(ModuleDefinition m)
    {
        var attribute = m.Type.GetCustomAttribute<ShowVersionAttribute>();
        var showVersion = attribute is not null;

        return new ModuleDescriptor(m.Name
            , m.Instance ?? m.Instantiate(serviceProvider)
            , m.IgnoreLicenseCheck
            , showVersion
            , attribute?.ModuleDisplayNameInVersion);
    }
}
