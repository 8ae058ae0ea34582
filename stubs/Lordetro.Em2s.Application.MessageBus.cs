// Stand-in for the EM2S message bus feature (Lordetro.Em2s.Application.MessageBus): collects the internal event handlers that modules register.
namespace Lordetro.Em2s.Application.MessageBus;

public static class MessageBusFeatureExtensions
{
    public static RuntimeInitializationFeatures MessageBus(this RuntimeInitializationFeatures features, Action<MessageBusFeatureOptions> configure)
    {
        configure(new MessageBusFeatureOptions(features.Context));
        return features;
    }
}

public class MessageBusFeatureOptions(RuntimeInitializationContext context)
{
    public MessageBusFeatureOptions RegisterInternalEventHandler<THandler, TEvent>()
    {
        if (!context.InternalEventHandlersTypes.Contains(typeof(THandler)))
        {
            context.InternalEventHandlersTypes.Add(typeof(THandler));
        }
        return this;
    }
}
