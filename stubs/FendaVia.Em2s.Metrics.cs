// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Metrics namespace (not available as a package): the scheduler metrics.
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;

namespace FendaVia.Em2s.Metrics;

// Publishes, per scheduled task (tag "task"), the last status, progress and duration reported to it, on the "Em2s.Scheduler" meter.
public class SchedulerInstrumentations : IDisposable
{
    private readonly Meter meter = new("Em2s.Scheduler");
    private readonly ConcurrentDictionary<string, double> statuses = new();
    private readonly ConcurrentDictionary<string, double> progresses = new();
    private readonly ConcurrentDictionary<string, double> durations = new();

    public SchedulerInstrumentations()
    {
        meter.CreateObservableGauge("em2s_scheduler_task_status", () => Observe(statuses), description: "Last status of each scheduled task (numeric value of the status).");
        meter.CreateObservableGauge("em2s_scheduler_task_progress", () => Observe(progresses), description: "Last progress value of each scheduled task.");
        meter.CreateObservableGauge("em2s_scheduler_task_duration_ms", () => Observe(durations), description: "Last duration of each scheduled task, in milliseconds.");
    }

    public void SetTaskStatus(string name, Enum status) => statuses[name] = Convert.ToDouble(status);

    public void SetTaskProgress(string name, double progress) => progresses[name] = progress;

    public void SetTaskDuration(string name, double durationInMilliseconds) => durations[name] = durationInMilliseconds;

    public void Dispose() => meter.Dispose();

    private static IEnumerable<Measurement<double>> Observe(ConcurrentDictionary<string, double> values) =>
        values.Select(v => new Measurement<double>(v.Value, new KeyValuePair<string, object>("task", v.Key))).ToArray();
}
