/*
 * Builds and starts a generic host that serves a web application through the startup class
 * `TStartup`, wiring up configuration, logging and services first. Callers make an
 * `ApplicationStartOptions` (via `Default` or `Create`, then the fluent setters) and pass it to
 * `StartAsync`. `StartAsync` sets the current directory, builds the host through
 * `CreateHostBuilder` and `ConfigureAndGetWebHost`, then either runs the host until shutdown or
 * only starts it. Configuration comes from `EM2S_` environment variables, mapped command-line
 * switches and a vault source. That configuration creates the Serilog logger, routes the app's
 * trace sources into it and sets up HTTP.sys.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Reflection;
using FendaVia.Common;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime.Configuration;
using Lordetro.Em2s.Application.Foundation.Hosting;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Serilog;
using Serilog.Extensions.Logging;
using Lordetro.Em2s.Application.SignalR;
using Lordetro.Em2s.Application.Foundation.Modularity;
using Lordetro.Em2s.Application.BuildingBlocks;
using Lordetro.Em2s.SecretsManagement.HashiCorpVault;

namespace Lordetro.Em2s.Application.Foundation;

public class ApplicationStartOptions
{
    /// <summary>
    /// When true, `StartAsync` waits for shutdown and flushes the logger afterwards. When false, it
    /// returns as soon as the host has started and leaves the logger open.
    /// </summary>
    public bool BlockUntilApplicationShutDown { get; } = true;

    private ApplicationStartOptions()
    {
        Args = [];
        StartingDirectory = GetDefaultStartingDirectory();
    }

    private ApplicationStartOptions(
        string[]? args = null,
        string? startingDirectory = null,
        Action<IHostBuilder>? extraHostConfiguration = null,
        bool blockUntilApplicationShutDown = true)
    {
        Args = args ?? [];
        StartingDirectory = startingDirectory ?? GetDefaultStartingDirectory();
        ExtraHostConfiguration = extraHostConfiguration;
        BlockUntilApplicationShutDown = blockUntilApplicationShutDown;
    }

    /// <summary>
    /// Each access returns a fresh instance, so fluent setters called on one `Default` value do not
    /// leak into later ones.
    /// </summary>
    public static ApplicationStartOptions Default => new();
    public string[] Args { get; }
    public Action<IHostBuilder>? ExtraHostConfiguration { get; }
    internal Action<IServiceCollection>? ConfigureServicesAction { get; private set; }
    internal Action<Em2sRuntimeOptions>? ConfigureEm2sRuntimeOptionsAction { get; private set; }

    public string StartingDirectory { get; }

    public static ApplicationStartOptions Create(
        string[]? args = null,
        string? startingDirectory = null,
        Action<IHostBuilder>? extraHostConfiguration = null,
        bool blockUntilApplicationShutDown = true)
    {
        return new ApplicationStartOptions(args, startingDirectory, extraHostConfiguration,
            blockUntilApplicationShutDown);
    }

    /// <summary>
    /// Stores a single delegate, so a second call replaces the first rather than chaining them.
    /// </summary>
    public ApplicationStartOptions ConfigureServices(Action<IServiceCollection> configureServices)
    {
        ConfigureServicesAction = configureServices;
        return this;
    }

    public ApplicationStartOptions ConfigureEm2SRuntimeOptions(Action<Em2sRuntimeOptions> configureEm2SRuntimeOptions)
    {
        ConfigureEm2sRuntimeOptionsAction = configureEm2SRuntimeOptions;
        return this;
    }

    private static string GetDefaultStartingDirectory()
    {
        // Uses the folder of the assembly holding this class, not the entry assembly or the
        // process working directory.
        return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
    }
}

[ExcludeFromCodeCoverage(Justification = "Infrastructure code tested by integration tests")]
public static class Em2sApplication
{
    /// <summary>
    /// Created once per process and attached to every log event as `ApplicationSession`, so all
    /// logs from one run can be grouped.
    /// </summary>
    private static readonly Guid ApplicationSessionId = Guid.NewGuid();

    /// <summary>
    /// Lets short switches set hierarchical keys. For example, `--mode X` on the command line
    /// becomes the configuration value `Em2s:Mode = X`.
    /// </summary>
    private static readonly Dictionary<string, string> ApplicationSwitchMappings = new()
    {
        { "--modules-locations", "Modularity:ModulesLocations" },
        { "--modules", "Modularity:EnabledModules" },
        { "--maintenance", "Em2s:EnableMaintenanceState" },
        { "--mode", "Em2s:Mode" }
    };

    public static async Task<IHost> StartAsync<TStartup>(ApplicationStartOptions options) where TStartup : class
    {
        PrintEm2sInfo();

        if (Thread.CurrentPrincipal == null)
        {
            AppDomain.CurrentDomain.SetThreadPrincipal(BuiltinUsers.Em2sSystem); // exécution en tant que système
        }

        try
        {
            // Changes the process-wide working directory, so relative paths used while building
            // and running the host resolve against `StartingDirectory`.
            Directory.SetCurrentDirectory(options.StartingDirectory);
            var host = ConfigureAndGetWebHost<TStartup>(options);
            if (Environment.UserInteractive)
            {
                SetConsoleTitle(host);
            }

            // `RunAsync` completes only after shutdown. `StartAsync` completes once the host is
            // up, and the caller then owns the returned host and must stop it.
            if (options.BlockUntilApplicationShutDown)
            {
                await host.RunAsync();
            }
            else
            {
                await host.StartAsync();
            }

            return host;
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Host terminated unexpectedly");
            throw;
        }
        finally
        {
            // In non-blocking mode the host is still running when this method returns, so the
            // global logger must stay usable.
            if (options.BlockUntilApplicationShutDown)
            {
                Log.CloseAndFlush();
            }
        }
    }

    private static IHost ConfigureAndGetWebHost<TStartup>(ApplicationStartOptions options) where TStartup : class
    {
        var builder = CreateHostBuilder<TStartup>(options);
        // Applied before the caller's extra configuration, so `ExtraHostConfiguration` can
        // override what it sets.
        builder.UseWindowsService();
        options.ExtraHostConfiguration?.Invoke(builder);

        return builder.Build();
    }

    private static void CreateSerilogLogger(IConfiguration configuration)
    {
        Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .Enrich.WithProperty("ApplicationSession", ApplicationSessionId)
            .Enrich.WithProperty("Version", ApplicationVersionInfo.ProductVersion)
            .CreateLogger();

        // Sources must be registered first, because the redirection step only attaches listeners
        // to sources already in the registry.
        RegisterAllTraceSourcesFromEm2sAssemblies();
        RedirectTraceSourcesToLogger();
    }

    private static void RedirectTraceSourcesToLogger()
    {
        // Drops default entries so that reading `Name` and `Listeners` below does not hit a null
        // source.
        var traceSources = TraceSourceRegistry.TraceSources
            .Where(t => t != default!);

        foreach (var traceSource in traceSources)
        {
            var listener = new SerilogTraceListener.SerilogTraceListener(traceSource.Name);
            traceSource.Listeners.Add(listener);
            // Lets every trace level through to the listener, leaving filtering to the Serilog
            // minimum levels read from configuration.
            traceSource.Switch.Level = SourceLevels.All;
        }
    }

    private static void RegisterAllTraceSourcesFromEm2sAssemblies()
    {
        // Only assemblies already loaded at this moment are scanned. Each one is picked by a
        // case-insensitive substring match on its full name.
        AppDomain.CurrentDomain
            .GetAssemblies()
            .Where(a =>
                a.FullName!.Contains("lordetro", StringComparison.InvariantCultureIgnoreCase) ||
                a.FullName!.Contains("rallavik", StringComparison.InvariantCultureIgnoreCase))
            .ForEach(assembly => TraceSourceRegistry.RegisterAllTraceSourcesFromAssembly(assembly));
    }

    private static IHostBuilder CreateHostBuilder<TStartup>(ApplicationStartOptions options) where TStartup : class
    {
        IWebHostBuilder webBuilder = null;
        return Host.CreateDefaultBuilder(options.Args)
            .ConfigureAppConfiguration(builder =>
            {
                // Later sources override earlier ones, so command-line switches win over `EM2S_`
                // variables, and the vault source is added last. The prefix is stripped, so
                // `EM2S_Em2s__Mode` becomes `Em2s:Mode`.
                builder.AddEnvironmentVariables(prefix: "EM2S_");

                builder.AddCommandLine(options.Args, ApplicationSwitchMappings);
                builder.AddHashiCorpVault();

                // Builds an intermediate configuration here so the logger and HTTP.sys settings
                // are available before the host itself is built.
                IConfigurationRoot configuration = builder.Build();

                CreateSerilogLogger(configuration);
                // Relies on `webBuilder` having been assigned inside `ConfigureWebHostDefaults`
                // before this configuration callback runs at build time.
                webBuilder.UseEm2sHttpSys(configuration);
            })
            .UseSerilog()
            .UseContentRoot(AppContext.BaseDirectory)
            .ConfigureWebHostDefaults(builder =>
            {
                webBuilder = builder;


                builder.ConfigureServices(services =>
                    {
                        // Registered before the caller's services, so `ConfigureServicesAction`
                        // can add to or replace these registrations.
                        services.AddModularityInfrastructure();
                        options.ConfigureServicesAction?.Invoke(services);
                        if (options.ConfigureEm2sRuntimeOptionsAction != null)
                        {
                            // Registers the delegate itself as a singleton
                            // `Action<Em2sRuntimeOptions>`, for later resolution from the
                            // container.
                            services.AddSingleton(options.ConfigureEm2sRuntimeOptionsAction);
                        }
                    })
                    .UseStartup<TStartup>();
            });
    }

    private static void PrintEm2sInfo()
    {
        // ReSharper disable All
        Console.WriteLine(@$"
  ______  __  __  ___  _____ 
 |  ____||  \/  ||_  )/ ____|
 | |__   | \  / | / /| (___  
 |  __|  | |\/| |/___|\___ \ 
 | |____ | |  | |     ____) |
 |______||_|  |_|    |_____/   v{ApplicationVersionInfo.ProductVersionWithoutCommitId}
 .net {Environment.Version}                            
            ");
        // ReSharper restore All
    }

    private static void SetConsoleTitle(IHost host)
    {
        // Throws if `Em2sRuntimeConfiguration` has not been registered. The title is only set when
        // the process runs interactively.
        var runtimeConfiguration = host.Services.GetRequiredService<Em2sRuntimeConfiguration>();

        // Yields null when no `urls` value is configured, in which case that part of the title is
        // empty.
        var urls = host.Services.GetService<IConfiguration>()?.GetValue<string>("urls");

        Console.Title = $"{runtimeConfiguration.ApplicationName} @ {urls} | v{ApplicationVersionInfo.ProductVersionWithoutCommitId}";
    }
}
