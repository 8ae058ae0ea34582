// Stand-in for the EM2S runtime engine's FendaVia.Em2s.ComputeMethods namespace (not available as a package).
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

public enum ComputeMethodsFeature { ComputeMethodsExperimental }

public interface IMethodWithPreviousValueExtension { bool ExtendPreviousValue { get; set; } }

public abstract class InstantaneousComputeMethodBase<T>
{
    public bool IgnoreInvalidValues { get; set; }
    public bool IgnoreMissingValues { get; set; }
    public TimeSpan MaxGap { get; set; }
}

public abstract class RecurrentComputeMethodBase<T> : InstantaneousComputeMethodBase<T>
{
    public TimeSpan TimeWindow { get; set; }
    public TimeSpan TimeWindowOffset { get; set; }
}

public class ResamplingComputeMethod { public ScalarTimeSeries InputTimeSeries { get; set; } public RecurringPeriod Period { get; set; } }
