/*
 * Discovers modules by loading every DLL in the top level of each configured folder that exists,
 * then keeps only the definitions named in an enabled list. The provider is registered as a
 * singleton. The folder scan and assembly loading are deferred, so they run again each time the
 * returned sequence is enumerated.
 */
using System.Reflection;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Foundation.Modularity;
using Lordetro.Em2s.Application.Modularity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Lordetro.Em2s.Application.Modularity
{
    public interface IModulesProvider
    {
        IEnumerable<ModuleDefinition> GetModules();
    }
}

namespace Lordetro.Em2s.Application.Foundation.Modularity
{
    /// <summary>
    /// Provides the modules found in the assemblies of the configured modules locations, keeping the enabled ones.
    /// </summary>
    internal class ModulesProvider(IOptions<ModularityOptions> options) : IModulesProvider
    {
        /// <summary>
        /// Entries may be separated by semicolons or commas, mixed freely. Split trims them and
        /// drops empty entries, so "A; B,,C" gives A, B and C.
        /// </summary>
        private static readonly char[] Separators = [';', ','];

        public IEnumerable<ModuleDefinition> GetModules()
        {
            // Read once per call. A module is kept only when its name matches an entry, ignoring
            // case, so with EnabledModules unset the result is always empty.
            var enabledModules = Split(options.Value.EnabledModules);

            return Split(options.Value.ModulesLocations)
                .Where(Directory.Exists)
                .SelectMany(location => Directory.GetFiles(location, "*.dll"))
                .SelectMany(LoadTypes)
                .GetModuleDefinitions()
                .Where(m => enabledModules.Contains(m.Name, StringComparer.OrdinalIgnoreCase));
        }

        private static string[] Split(string? value) =>
            value?.Split(Separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? [];

        /// <summary>
        /// A file that is not a loadable .NET assembly, or whose types partly fail to load,
        /// contributes no types at all instead of stopping discovery. Any other exception
        /// propagates.
        /// </summary>
        private static IEnumerable<Type> LoadTypes(string assemblyPath)
        {
            try
            {
                return Assembly.LoadFrom(assemblyPath).GetTypes();
            }
            catch (Exception ex) when (ex is BadImageFormatException or ReflectionTypeLoadException or FileLoadException)
            {
                return [];
            }
        }
    }
}

namespace Lordetro.Em2s.Application.BuildingBlocks
{
    public static class ModularityInfrastructureExtensions
    {
        public static IServiceCollection AddModularityInfrastructure(this IServiceCollection services) =>
            services.AddSingleton<IModulesProvider, ModulesProvider>();
    }
}
