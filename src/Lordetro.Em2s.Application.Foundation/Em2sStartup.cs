/*
 * Wires the hosting startup to the EM2S setup extensions: ConfigureServices passes the
 * configuration captured in the constructor to the service registration, and Configure hands the
 * application builder and environment to the pipeline setup.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Foundation;

public class Em2sStartup
{
    public Em2sStartup(IConfiguration configuration)
    {
        Configuration = configuration;
    }

    private IConfiguration Configuration { get; }

    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        app.ConfigureEm2sApplication(env);
    }

    public void ConfigureServices(IServiceCollection services)
    {
        services.ConfigureEm2sServices(Configuration);
    }
}
