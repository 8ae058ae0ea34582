/*
 * Publishes a task-completed event on the in-process bus, then reads the metrics text served at
 * /metrics. It checks that the scheduler metrics recorded the event under the task's name.
 */
using FendaVia.Em2s.Execution;
using Lordetro.Em2s.Bus;

namespace Lordetro.Em2s.Application.Foundation.Tests;

public class ObservabilityTests
{
    /// <summary>
    /// The event is published under the ITaskCompleted interface type, so it reaches the handlers
    /// registered for ITaskCompleted rather than for this record type.
    /// </summary>
    record TaskCompleted(string Name, TaskExecutionStatus Status, double ProgressValue, TimeSpan? Duration) : ITaskCompleted;

    [Fact]
    public async Task A_task_event_published_on_the_bus_shows_in_the_metrics_with_its_task_name()
    {
        await using var host = await Em2sTestHost.StartAsync();

        await host.Get<IInternalEventPublisher>().PublishAsync<ITaskCompleted>(new TaskCompleted("nightly-import", TaskExecutionStatus.Completed, 1, TimeSpan.FromSeconds(2)));

        var metrics = await host.Client.GetStringAsync("metrics");
        // A duration of 2 seconds must appear as 2000 milliseconds, and the status gauge must read
        // 2 for Completed. Both values are labelled with the scope Em2s.Scheduler and the task
        // name.
        Assert.Contains("em2s_scheduler_task_duration_ms{otel_scope_name=\"Em2s.Scheduler\",task=\"nightly-import\"} 2000", metrics);
        Assert.Contains("em2s_scheduler_task_status{otel_scope_name=\"Em2s.Scheduler\",task=\"nightly-import\"} 2", metrics);
    }
}
