// Stand-in for the Lordetro.Em2s.Bus library: internal events dispatched in-process to their registered handlers.
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Bus;

public interface IInternalEventHandler<TEvent>
{
    Task HandleAsync(IInternalEventReceptionContext<TEvent> context, CancellationToken cancellationToken = default);
}

public interface IInternalEventReceptionContext<TEvent>
{
    TEvent Event { get; }
}

public interface IInternalEventPublisher
{
    Task PublishAsync<TEvent>(TEvent @event, CancellationToken cancellationToken = default);
}

public class InternalEventPublisher(IServiceScopeFactory scopeFactory) : IInternalEventPublisher
{
    public async Task PublishAsync<TEvent>(TEvent @event, CancellationToken cancellationToken = default)
    {
        using var scope = scopeFactory.CreateScope();
        foreach (var handler in scope.ServiceProvider.GetServices<IInternalEventHandler<TEvent>>())
        {
            await handler.HandleAsync(new ReceptionContext<TEvent>(@event), cancellationToken);
        }
    }

    record ReceptionContext<TEvent>(TEvent Event) : IInternalEventReceptionContext<TEvent>;
}
