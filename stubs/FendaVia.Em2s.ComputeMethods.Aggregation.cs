// Stand-in for the EM2S runtime engine's FendaVia.Em2s.ComputeMethods.Aggregation namespace (not available as a package).
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods.Aggregation;

public class InstantAggregationComputeMethod { public ScalarTimeSeries InputTimeSeries { get; set; } }
public class InstantRollingAggregationComputeMethod { public TimeSpan TimeWindow { get; set; } public ScalarTimeSeries InputTimeSeries { get; set; } }
public class PeriodicAggregationComputeMethod { public ScalarTimeSeries InputTimeSeries { get; set; } }
public class PeriodicAggregationWithResetComputeMethod { public ScalarTimeSeries ResetTimeSeries { get; set; } public ScalarTimeSeries InputTimeSeries { get; set; } }
