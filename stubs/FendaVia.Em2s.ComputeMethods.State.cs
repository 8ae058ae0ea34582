// Stand-in for the EM2S runtime engine's FendaVia.Em2s.ComputeMethods.State namespace (not available as a package).
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods.State;

public class PeriodicStateCountComputeMethod { public ScalarTimeSeries StateTimeSeries { get; set; } public RecurringPeriod Period { get; set; } }
public class PeriodicStateDurationComputeMethod { public ScalarTimeSeries StateTimeSeries { get; set; } public RecurringPeriod Period { get; set; } }
