// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Runtime.Compute namespace (not available as a package).
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime.Compute;

public class ComputationOptions { public const string Key = "Computation"; }

public static class ComputeOptionsExtensions
{
    public static IServiceCollection RegisterComputeOptionsBaseEnricher<T>(this IServiceCollection services) where T : class
        => services.AddTransient<T>();
}

public interface IComputeManager { }
public class RuntimeComputeManager : IComputeManager { }
public interface ITimeSeriesComputeStrategyFactory { }
public class TimeSeriesComputeStrategyFactory : ITimeSeriesComputeStrategyFactory { }
public class StatelessComputeOptionsBaseEnricher { }
public class TimeSeriesComputeSynchronization { }
public class TimeSeriesSynchronizedComputationStrategy { }
