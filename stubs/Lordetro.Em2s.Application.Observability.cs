// Stand-in for the EM2S observability feature (Lordetro.Em2s.Application.Observability): collects the metrics and traces setups that modules register.
using OpenTelemetry.Metrics;
using OpenTelemetry.Trace;

namespace Lordetro.Em2s.Application.Observability;

public static class ObservabilityFeatureExtensions
{
    public static RuntimeInitializationFeatures Observability(this RuntimeInitializationFeatures features, Action<ObservabilityOptions> configure)
    {
        configure(new ObservabilityOptions(features.Context));
        return features;
    }
}

public class ObservabilityOptions(RuntimeInitializationContext context)
{
    public ObservabilityOptions ConfigureMetrics(Action<MeterProviderBuilder> configure)
    {
        context.ConfigureMetricsActions.Add(configure);
        return this;
    }

    public ObservabilityOptions ConfigureTraces<T>(Action<TracerProviderBuilder> configure)
    {
        context.ConfigureTracesActions.Add(configure);
        return this;
    }
}
