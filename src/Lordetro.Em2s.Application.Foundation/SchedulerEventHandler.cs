/*
 * Receives internal bus events for task creation, progress and completion, and copies each task's
 * status, progress and duration into the scheduler instrumentation, keyed by task name. Every
 * handler finishes synchronously and ignores its cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metrics;
using Lordetro.Em2s.Bus;

namespace Lordetro.Em2s.Application.Foundation;

internal class SchedulerEventHandler :
    IInternalEventHandler<ITaskCreated>,
    IInternalEventHandler<ITaskProgressUpdated>,
    IInternalEventHandler<ITaskCompleted>
{
    public readonly SchedulerInstrumentations schedulerInstrumentations;

    public SchedulerEventHandler(SchedulerInstrumentations schedulerInstrumentations)
    {
        this.schedulerInstrumentations = schedulerInstrumentations;
    }

    public Task HandleAsync(IInternalEventReceptionContext<ITaskCreated> context,
        CancellationToken cancellationToken = default)
    {
        // A newly created task records status and progress but no duration.
        UpdateInstrumentations(context.Event);

        return Task.CompletedTask;
    }

    public Task HandleAsync(IInternalEventReceptionContext<ITaskProgressUpdated> context,
        CancellationToken cancellationToken = default)
    {
        // A missing duration is recorded as 0 milliseconds, so the duration value is always set on
        // progress events.
        schedulerInstrumentations.SetTaskDuration(context.Event.Name, context.Event.Duration?.TotalMilliseconds ?? 0);
        UpdateInstrumentations(context.Event);

        return Task.CompletedTask;
    }

    public Task HandleAsync(IInternalEventReceptionContext<ITaskCompleted> context,
        CancellationToken cancellationToken = default)
    {
        // Completion writes the final duration the same way as progress, with 0 when the duration
        // is missing.
        schedulerInstrumentations.SetTaskDuration(context.Event.Name, context.Event.Duration?.TotalMilliseconds ?? 0);
        UpdateInstrumentations(context.Event);

        return Task.CompletedTask;
    }

    /// <summary>
    /// The ITaskInternalEvent constraint lets all three event types share this code for their Name,
    /// Status and ProgressValue.
    /// </summary>
    private void UpdateInstrumentations<TEvent>(TEvent ev) where TEvent : ITaskInternalEvent
    {
        schedulerInstrumentations.SetTaskStatus(ev.Name, ev.Status);
        schedulerInstrumentations.SetTaskProgress(ev.Name, ev.ProgressValue);
    }
}
