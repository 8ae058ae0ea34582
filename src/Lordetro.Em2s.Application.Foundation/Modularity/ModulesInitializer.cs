/*
 * Bridges application modules into hosting setup: one method lets each module instance adjust MVC,
 * and the other registers every module from the module service with the EM2S runtime options. Both
 * build a temporary service provider from the services registered so far and dispose it on return,
 * so they see only registrations made before the call.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.Configuration;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime.Abstractions;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Lordetro.Em2s.Application.Foundation.Modularity
{
    [ExcludeFromCodeCoverage]
    internal static class ModulesInitializer
    {
        public static IMvcBuilder ConfigureMvcOnModules(this IMvcBuilder builder, IServiceCollection services)
        {
            using ServiceProvider serviceProvider = services.BuildServiceProvider();
            
            // OfType drops null instances and those not derived from ModuleBase, so only
            // ModuleBase instances get ConfigureMvc.
            foreach (var module in serviceProvider.GetRequiredService<ReadOnlyCollection<ApplicationModuleInfo>>()
                .Select(m => m.Instance)
                .OfType<ModuleBase>())
            {
                module.ConfigureMvc(builder);
            }

            return builder;
        }

        public static ModuleDescriptor[] RegisterModules(this Em2sRuntimeOptions options)
        {
            using ServiceProvider serviceProvider = options.Services.BuildServiceProvider();

            var moduleService = serviceProvider.GetRequiredService<IModuleService>();
            var logger = serviceProvider.GetService<ILogger<IModuleService>>();
            // Materialized once so the count in both log lines matches the modules iterated and
            // returned.
            var modules = moduleService.GetModules().ToArray();
            logger.LogInformation("Registering {ModuleCount} modules", modules.Length);

            foreach (var module in modules)
            {
                logger.LogInformation("Registering module {ModuleName} ({ModuleType})", module.Name, module.Type.FullName);
                // A ready instance is registered as is; otherwise the runtime gets the type alone.
                if (module.Instance != null)
                {
                    options.RegisterModule(module.Name, module.Instance);
                }
                else
                {
                    options.RegisterModule(module.Name, module.Type);
                }
            }

            logger.LogInformation("{ModuleCount} modules registered in the EM2S runtime", modules.Length);

            return modules;
        }
    }
}
