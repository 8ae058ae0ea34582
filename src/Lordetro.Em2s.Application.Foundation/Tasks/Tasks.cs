/*
 * Declares task and alarm entity types made only of settable properties, with no behavior of their
 * own here. ProcessRunnerTask and AlarmOnLackOfDataTask each carry an optional
 * SchedulerConfiguration. The exclusivity settings classes derive from ExclusivitySettingsBase.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Foundation.Tasks;

public class IdleTask : TaskBase
{
    public TimeSpan Duration { get; set; }
}

public class ProcessRunnerTask : TaskBase
{
    public string? ExecutablePath { get; set; }
    public string? WorkingDirectory { get; set; }
    public string? Arguments { get; set; }
    public TimeSpan Timeout { get; set; }
    public SchedulerConfiguration? Scheduler { get; set; }
}

public class AlarmOnLackOfDataTask : TaskBase
{
    public SchedulerConfiguration? Scheduler { get; set; }
    /// <summary>
    /// Starts as an empty list, so items can be added right away unless a caller assigns null.
    /// </summary>
    public List<TimeSeriesAlarm> TimeSeriesAlarmsCollection { get; set; } = [];
}

public class TimeSeriesAlarm : EntityBase
{
    public ScalarTimeSeries? AlarmTimeSeries { get; set; }
    public TimeSpan TimeSinceLastValue { get; set; }
    public string? AlarmLevel { get; set; }
    public string? AlarmGroup { get; set; }
}

public class PipelineTask : TaskBase;

public class ExclusivitySettingsBase;

public class PipelineExclusiveSettings : ExclusivitySettingsBase;

public class StrictlyExclusiveSettings : ExclusivitySettingsBase;
