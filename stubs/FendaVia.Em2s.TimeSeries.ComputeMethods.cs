// Stand-in for the EM2S runtime engine's FendaVia.Em2s.TimeSeries.ComputeMethods namespace (not available as a package).
namespace FendaVia.Em2s.TimeSeries.ComputeMethods;

public class InstantRunningAggregationComputeMethod { public ScalarTimeSeries InputTimeSeries { get; set; } public RecurringPeriod Period { get; set; } }
