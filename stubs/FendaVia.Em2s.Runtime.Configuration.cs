// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Runtime.Configuration namespace (not available as a package).
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime.Acquisition;
using FendaVia.Em2s.Runtime.License;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime.Configuration;

public interface IEm2sRuntimeOptions { }

public class Em2sRuntimeOptions(IServiceCollection services, IConfiguration configuration) : IEm2sRuntimeOptions
{
    public IServiceCollection Services { get; } = services;
    public IConfiguration Configuration { get; } = configuration;
    public string ConnectionStringName { get; set; } = "Em2s";
    public string PostGreConnectionStringName { get; set; } = "Em2sPostgres";
    public ModuleRegistry ModuleRegistry { get; } = new();
    public List<Action<IServiceCollection>> PostConfigureServicesActions { get; set; } = new();
    public List<Type> TypesToLoadInEntityStore { get; set; } = new();
    public Action<TimeSeriesManagerBuilder> TimeSeriesRepositoryConfigureAction { get; set; }
    public Action<TimeSeriesForecastManagerBuilder> ForecastTimeSeriesRepositoryConfigureAction { get; set; }
    public Action<DataSamplesCommentBuilder> TimeSeriesDataSamplesCommentRepositoryConfigureAction { get; set; }
    public Action<Em2sEventBusOptions> BusSetupAction { get; set; }
    public Action<Em2sRuntimeConfiguration> RuntimeConfigurationAction { get; set; }

    public void RegisterModule(string name, object instance) => ModuleRegistry.Add(new RegisteredModule(name, (IRuntimeModule)instance));

    public void RegisterModule(string name, Type type) => RegisterModule(name, Activator.CreateInstance(type, nonPublic: true));

    public void ConfigureRuntime(Action<Em2sRuntimeConfiguration> action) => RuntimeConfigurationAction += action;
}

public class Em2sRuntimeConfiguration : IRuntimeApplicationInformation
{
    public const string Key = "Em2s";
    public string ApplicationName { get; set; } = "EM2S";
    public Guid ApplicationId { get; set; }
    public TimeZoneInfo TimeZoneInfo { get; set; }
    public TimeSpan ShutdownTimeout { get; set; } = TimeSpan.FromSeconds(30);
    public LicenseOptions LicenseOptions { get; set; }
    public AcquisitionOptions AcquisitionOptions { get; set; }
    public ExecutionOptions ExecutionOptions { get; set; }
    public SchedulerOptions SchedulerOptions { get; set; }
    public DgmlOptions DumpGraphOptions { get; set; }
    public TimeSeriesManagerOptions TimeSeriesOptions { get; set; }
    public ConfigurationOptions ConfigurationOptions { get; set; } = new();
}
