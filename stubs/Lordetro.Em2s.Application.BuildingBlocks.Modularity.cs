// Stand-in for the EM2S platform's modularity building blocks (Lordetro.Em2s.Application.BuildingBlocks.Modularity): module base class, descriptors and attributes.
using Lordetro.Em2s.Application.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity;

[AttributeUsage(AttributeTargets.Class)]
public class ApplicationModuleAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ModuleDependencyAttribute(Type moduleType) : Attribute
{
    public Type ModuleType { get; } = moduleType;
}

[AttributeUsage(AttributeTargets.Class)]
public class ShowVersionAttribute : Attribute
{
    public string ModuleDisplayNameInVersion { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public class IgnoreLicenseCheckAttribute : Attribute { }

public class ModularityOptions
{
    public string ModulesLocations { get; set; }
    public string EnabledModules { get; set; }
}

public interface IModuleService
{
    IEnumerable<ModuleDescriptor> GetModules();
}

public class ApplicationModuleInfo(string name, object instance)
{
    public string Name { get; } = name;
    public object Instance { get; } = instance;
}

public class ModuleDefinition(string name, Type type)
{
    public string Name { get; } = name;
    public Type Type { get; } = type;
    public object Instance { get; set; }
    public bool IgnoreLicenseCheck { get; set; }

    public object Instantiate(IServiceProvider serviceProvider) => Instance = ActivatorUtilities.CreateInstance(serviceProvider, Type);
}

public class ModuleDescriptor(string name, object instance, bool ignoreLicenseCheck, bool showVersion, string moduleDisplayNameInVersion)
{
    public string Name { get; } = name;
    public object Instance { get; } = instance;
    public Type Type => Instance.GetType();
}

public abstract class ModuleBase : IRuntimeModule
{
    public void Initialize(RuntimeInitializationContext context) => OnInitialize(context);
    public void ConfigurePipeline(ApplicationPipelineConfigurationContext context) => OnConfigurePipeline(context);
    public void InitializeInfrastructure(InfrastructureInitializationContext context) { }
    public void ConfigureMvc(IMvcBuilder builder) => OnConfigureMvc(builder);
    public void MapEndpoints(IEndpointRouteBuilder builder) => OnMapEndpoints(builder);
    public void PreConfigurePipeline(IApplicationBuilder builder) => OnPreConfigurePipeline(builder);
    public void ConfigureAuthorization(IAuthorizationConfiguration configuration) => OnConfigureAuthorization(configuration);
    public void VersionStarted(RuntimeVersionStartedContext context) => OnVersionStarted(context);

    protected virtual void OnInitialize(RuntimeInitializationContext context) { }
    protected virtual void OnConfigureAuthorization(IAuthorizationConfigurationContext context) { }
    protected virtual void OnConfigureMvc(IMvcBuilder builder) => builder.AddApplicationPart(GetType().Assembly);
    protected virtual void OnMapEndpoints(IEndpointRouteBuilder builder) { }
    protected virtual void OnPreConfigurePipeline(IApplicationBuilder builder) { }
    protected virtual void OnConfigurePipeline(ApplicationPipelineConfigurationContext context) { }
    protected virtual void OnVersionStarted(RuntimeVersionStartedContext context) { }
}
