// Stand-in for the EM2S time series module library (Lordetro.Em2s.Application.TimeSeries).
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.TimeSeries;

public class TimeSeriesController : ControllerBase { }

public class TimeSeriesSourceDefaultValueManager
{
    public Task ApplyAsync() => Task.CompletedTask;
}

public class TimeSeriesFeatureOptions
{
    public TimeSeriesFeatureOptions RegisterBinaryRepository(object serializer) => this;
}

public static class TimeSeriesFeatureExtensions
{
    public static RuntimeInitializationFeatures TimeSeries(this RuntimeInitializationFeatures features, Action<TimeSeriesFeatureOptions> configure) => features;
    public static IServiceCollection AddDeferredSampleService(this IServiceCollection services) => services;
}
