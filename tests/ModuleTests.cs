/*
 * Starts hosts with the test modules from Em2sTestHost.ModulesLocation and checks what loading a
 * module changes. The tests cover its controller routes, a startup task whose failure aborts the
 * start, and a controller gated by a feature flag. They also cover a licence-guarded controller
 * and the start options that reach the service container and the runtime configuration. Changing
 * the modules or flags needs a fresh host, so several tests start two hosts in turn, each disposed
 * before the next starts.
 */
using System.Net;
using FendaVia.Em2s.Runtime.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Foundation.Tests;

public class ModuleTests
{
    [Fact]
    public async Task A_module_from_the_modules_locations_serves_its_controller_only_when_enabled()
    {
        await using (var host = await Em2sTestHost.StartWithModulesAsync("TestModule"))
        {
            // The ping route answers pong while TestModule is loaded. With only AnotherModule
            // loaded, the same path must give 404.
            Assert.Equal("pong", await host.Client.GetStringAsync("api/test-module/ping"));
        }

        await using (var host = await Em2sTestHost.StartWithModulesAsync("AnotherModule"))
        {
            Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync("api/test-module/ping")).StatusCode);
        }
    }

    [Fact]
    public async Task A_failing_startup_task_that_rethrows_stops_the_start()
    {
        // ThrowsAsync checks the exact type, so the startup task's InvalidOperationException must
        // leave the start unwrapped and keep its own message.
        var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => Em2sTestHost.StartWithModulesAsync("FailingStartup"));

        Assert.Equal("Startup task failed", exception.Message);
    }

    [Fact]
    public async Task A_feature_flagged_controller_is_served_only_while_its_feature_is_on()
    {
        await using (var host = await Em2sTestHost.StartWithModulesAsync("TestModule"))
        {
            // The feature is off by default, so the route gives 404. With
            // FeatureManagement:TestFeature=true the controller answers "on".
            Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync("api/test-feature")).StatusCode);
        }

        await using (var host = await Em2sTestHost.StartWithModulesAsync("TestModule", "--FeatureManagement:TestFeature=true"))
        {
            Assert.Equal("on", await host.Client.GetStringAsync("api/test-feature"));
        }
    }

    [Fact]
    public async Task The_licence_check_refuses_a_guarded_module_controller()
    {
        await using var host = await Em2sTestHost.StartWithModulesAsync("TestModule");

        // With the default configuration, the licensed route must answer 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("api/test-module/licensed")).StatusCode);
    }

    [Fact]
    public async Task Start_options_reach_the_services_and_the_runtime_options()
    {
        // The options are built by hand instead of through Em2sTestHost, so the result is a bare
        // IHost that is stopped explicitly. ConfigureServices adds a Uri singleton, and the
        // runtime callback sets ApplicationName to Custom.
        var options = ApplicationStartOptions.Create(["--urls", "http://127.0.0.1:0"], blockUntilApplicationShutDown: false)
            .ConfigureServices(services => services.AddSingleton(new Uri("http://extra.test/")))
            .ConfigureEm2SRuntimeOptions(runtime => runtime.ConfigureRuntime(configuration => configuration.ApplicationName = "Custom"));
        using var host = await Em2sApplication.StartAsync<Em2sStartup>(options);

        Assert.Equal("http://extra.test/", host.Services.GetRequiredService<Uri>().ToString());
        Assert.Equal("Custom", host.Services.GetRequiredService<Em2sRuntimeConfiguration>().ApplicationName);
        await host.StopAsync();
    }
}
