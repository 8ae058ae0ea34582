/*
 * Modules that the host tests load by name, each exercising one extension point. TestModule
 * registers a federated bundle before the pipeline is built and maps a hub that needs a signed-in
 * user. It also brings controllers for anonymous, culture, license-checked and feature-gated
 * endpoints. FailingStartupModule registers a startup task that throws.
 * AbstractRequiredFieldModule registers form metadata that marks an abstract-typed property as
 * required.
 */
using System.Globalization;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.Runtime.License;
using Lordetro.Em2s.Application;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Application.Modularity.Web;
using Lordetro.Em2s.Application.Web;
using Lordetro.Em2s.Configuration.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.TestModule;

/// <summary>A module loaded from its folder: controllers, a hub that needs a user and one federated bundle.</summary>
[ApplicationModule("TestModule")]
public class TestModule : ModuleBase
{
    /// <summary>
    /// This runs at pipeline pre-configuration, so the manifest provider is taken from the already
    /// built service provider.
    /// </summary>
    protected override void OnPreConfigurePipeline(IApplicationBuilder builder) =>
        builder.ApplicationServices.GetRequiredService<IFederatedModulesManifestProvider>().Register(new FederatedModuleBundle { RemoteName = "testModule" });

    /// <summary>
    /// This path is the one the access-token test connects to.
    /// </summary>
    protected override void OnMapEndpoints(IEndpointRouteBuilder builder) => builder.MapHub<UserHub>("hubs/test-module.user");
}

[Authorize]
public class UserHub : Hub
{
    /// <summary>
    /// Yields null when the connection has no identity name. Otherwise it returns the user name
    /// carried by the token.
    /// </summary>
    public string WhoAmI() => Context.User?.Identity?.Name;
}

[ApiController]
[Route("api/test-module")]
public class TestModuleController : ControllerBase
{
    [HttpGet("ping")]
    [AllowAnonymous]
    public string Ping() => "pong";

    /// <summary>
    /// Returns the UI culture name of the current request, which the culture test compares with the
    /// stored language code.
    /// </summary>
    [HttpGet("culture")]
    public string Culture() => CultureInfo.CurrentUICulture.Name;

    [HttpGet("licensed")]
    [AllowAnonymous]
    [ServiceFilter(typeof(LicenseCheckerFilter))]
    public string Licensed() => "licensed";
}

[ApiController]
[AllowAnonymous]
[IsFeatureEnabled("TestFeature")]
[Route("api/test-feature")]
public class TestFeatureController : ControllerBase
{
    [HttpGet]
    public string Get() => "on";
}

/// <summary>A module whose startup task fails and stops the start.</summary>
[ApplicationModule("FailingStartup")]
public class FailingStartupModule : ModuleBase
{
    /// <summary>
    /// The task is registered during initialization, so it runs as part of the host start.
    /// </summary>
    protected override void OnInitialize(RuntimeInitializationContext context) => context.RegisterStartupTask<FailingTask>();
}

public class FailingTask : IStartupTask
{
    public string Name => "Failing task";
    /// <summary>
    /// Set to true so the exception from ExecuteAsync stops the start, as the module summary
    /// describes.
    /// </summary>
    public bool RethrowException => true;
    public Task ExecuteAsync(CancellationToken cancellationToken = default) => throw new InvalidOperationException("Startup task failed");
}

/// <summary>A module whose form requires an abstract field that no registered type derives from.</summary>
[ApplicationModule("AbstractRequiredField")]
public class AbstractRequiredFieldModule : ModuleBase
{
    /// <summary>
    /// Pump and the abstract PumpDriver are both registered, but no concrete driver type is.
    /// </summary>
    protected override void OnInitialize(RuntimeInitializationContext context) =>
        context.Features.Configurator(o => o.RegisterObject<Pump>().RegisterObject<PumpDriver>().RegisterConfiguratorFormMetadataBuilder<PumpFormMetadataBuilder>());
}

public class Pump
{
    public PumpDriver Driver { get; set; }
}

public abstract class PumpDriver;

public class PumpFormMetadataBuilder : IFormMetadataBuilder
{
    /// <summary>
    /// Marks Driver as required on the Pump form, even though its type, PumpDriver, is abstract.
    /// </summary>
    public void Configure(IFormMetadataService service) => service.ForType<Pump>().ShowRequired(p => p.Driver);
}
