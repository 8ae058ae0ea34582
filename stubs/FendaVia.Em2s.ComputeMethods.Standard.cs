// Stand-in for the EM2S runtime engine's FendaVia.Em2s.ComputeMethods.Standard namespace (not available as a package).
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods.Standard;

public class DailyYearVariationComputeMethod { public ScalarTimeSeries InputTimeSeries { get; set; } }
public class PeriodicIndexDifferenceComputeMethod { public ScalarTimeSeries IndexTimeSeries { get; set; } }
