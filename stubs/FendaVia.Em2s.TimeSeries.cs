// Stand-in for the EM2S runtime engine's FendaVia.Em2s.TimeSeries namespace (not available as a package).
using FendaVia.Em2s.Alarms;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.TimeSeries;

public interface IFormattedDataSampleConverter { }
public interface ITimeSeriesDataContainerManager { }
public interface ITimeSeriesDependencyGraphFactory { }
public interface ITimeSeriesPurgeService { }
public interface IScalarTimeSeriesDataSampleDeleted { }
public interface IScalarTimeSeriesDataSamplesSaved { }

public class DefaultFormattedDataSampleConverter : IFormattedDataSampleConverter { }
public class TimeSeriesDataContainerManager : ITimeSeriesDataContainerManager { }
public class DefaultTimeSeriesDependencyGraphFactory : ITimeSeriesDependencyGraphFactory { }
public class StatelessTimeSeriesDependencyGraphFactory : ITimeSeriesDependencyGraphFactory { }
public class TimeSeriesPurgeService : ITimeSeriesPurgeService { }

public class DataSamplesCommentBuilder { }
public class TimeSeriesForecastManagerBuilder { }
public class TimeSeriesManagerBuilder { }
public class TimeSeriesManagerOptions { }
public class StatelessTimeSeriesDependencyGraph { }

public class NoneDataConnectorSource { }
public class ScalarAggregation { }
public class ScalarTimeSpanAggregation { }
public class ScalarTableConversion { }
public class ScalarBackwardStepGapFiller { }
public class ScalarDefaultValueGapFiller { }
public class ScalarForwardStepGapFiller { }
public class ScalarLinearInterpolationGapFiller { }

public class ConversionElement { public double InputValue { get; set; } public double OutputValue { get; set; } }
public class FaultIndicator { public ScalarTimeSeries TimeSeries { get; set; } }

public abstract class ValidatorBase { public string Origin { get; set; } }
public class ScalarFaultValidator : ValidatorBase { public List<FaultIndicator> FaultIndicators { get; set; } }
public class ScalarSlopeValidator : ValidatorBase { public TimeSpan MaximumLastDataSampleTimeSpan { get; set; } public TimeSpan SlopeTimeSpan { get; set; } }
public class ScalarDeadbandValidator : ValidatorBase { }
public class ScalarMinMaxValidator : ValidatorBase { }

public class TimeSeriesSource<T> { public T SourceDefaultValue { get; set; } }
public class UserInputTimeSeriesSource : TimeSeriesSource<double> { }

public abstract class TimeSeriesBase : EntityBase { }

public class ScalarTimeSeries : TimeSeriesBase
{
    public object ComputeMethod { get; set; }
    public TimeSeriesSource<double> Source { get; set; }
    public EntityBase Parent { get; set; }
    public Quantity Quantity { get; set; }
    public List<ValidatorBase> Validators { get; set; }
    public object GapFiller { get; set; }
    public List<ScalarTimeSeriesAlarm> Alarms { get; set; }
    public ScalarTimeSeries CriticalUpperThresholdTimeSeries { get; set; }
    public ScalarTimeSeries WarningUpperThresholdTimeSeries { get; set; }
    public ScalarTimeSeries CriticalLowerThresholdTimeSeries { get; set; }
    public ScalarTimeSeries WarningLowerThresholdTimeSeries { get; set; }
    public ScalarTimeSeries TargetTimeSeries { get; set; }
}

public class ScalarTimeSeriesAlarm : EntityBase
{
    public List<ThresholdAlarmCondition> Conditions { get; set; }
    public string GroupName { get; set; }
    public int Level { get; set; }
}

public static class TimeSeriesServiceCollectionExtensions
{
    public static TimeSeriesManagerBuilder UseTimeSeriesManager<T>(this IServiceCollection services) => new();
    public static TimeSeriesForecastManagerBuilder UseTimeSeriesForecastManager<T>(this IServiceCollection services) => new();
    public static DataSamplesCommentBuilder AddDataSamplesComment(this IServiceCollection services) => new();
}
