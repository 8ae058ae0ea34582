// Stand-in for the EM2S scheduler feature (Lordetro.Em2s.Application.Scheduler).
namespace Lordetro.Em2s.Application.Scheduler;

public class SchedulerFeatureOptions
{
    public SchedulerFeatureOptions RegisterScheduledComputation<T>() => this;
    public SchedulerFeatureOptions RegisterConfiguredTasks<T>() => this;
}

public static class SchedulerFeatureExtensions
{
    public static RuntimeInitializationFeatures Scheduler(this RuntimeInitializationFeatures features, Action<SchedulerFeatureOptions> configure) => features;
}
