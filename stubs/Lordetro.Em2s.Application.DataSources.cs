// Stand-in for the EM2S data sources feature (Lordetro.Em2s.Application.DataSources).
namespace Lordetro.Em2s.Application.DataSources;

public class ScalarTimeSeriesDataSource { }

public class DataSourcesOptions
{
    public DataSourcesOptions AddDataSource<T>() => this;
}

public static class DataSourcesFeatureExtensions
{
    public static RuntimeInitializationFeatures DataSources(this RuntimeInitializationFeatures features, Action<DataSourcesOptions> configure) => features;
    public static RuntimeInitializationContext AddDataSourceProviderManager(this RuntimeInitializationContext context) => context;
}
