// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Execution namespace (not available as a package).
using System.Diagnostics;
using FendaVia.Em2s.Runtime;

namespace FendaVia.Em2s.Execution;

public enum TaskExecutionStatus { Created, Running, Completed, Failed }

public interface ITaskInternalEvent
{
    string Name { get; }
    TaskExecutionStatus Status { get; }
    double ProgressValue { get; }
    TimeSpan? Duration { get; }
}
public interface ITaskCreated : ITaskInternalEvent { }
public interface ITaskProgressUpdated : ITaskInternalEvent { }
public interface ITaskCompleted : ITaskInternalEvent { }

public class ExecutionApplicationConfiguration(SiteApplication site)
{
    readonly List<Type> singletonEntityTypes = new();
    public SiteApplication Site { get; } = site;
    public void RegisterSingletonEntity(Type type) => singletonEntityTypes.Add(type);
}

public class ExecutionApplicationLog(TraceSource traceSource) { public TraceSource TraceSource { get; } = traceSource; }

public interface IExecutionApplication : FendaVia.Em2s.IServiceProvider { }
public interface IExecutionApplicationServiceManager { }
public interface ISiteApplicationInstance { }
public interface IExecutionApplicationModuleManager { }
public class ExecutionApplicationModuleManager : IExecutionApplicationModuleManager { }
public interface IExecutionContext { }
public class StatelessExecutionContext : IExecutionContext { }
public interface IExecutionManager { }
public class RuntimeExecutionManager : IExecutionManager { }
public class StatelessExecutionManager : IExecutionManager { }
public interface IExecutionRepositoriesFactory { }
public class ExecutionRepositoriesFactory : IExecutionRepositoriesFactory { }
public interface IExecutionVersionManager { }
public class ExecutionVersionManager : IExecutionVersionManager { }
public class StatelessExecutionVersionManager : IExecutionVersionManager { }
public interface ISimulationManager { }
public class SimulationManager : ISimulationManager { }
public interface ITimeService { }
public class TimeService : ITimeService { }
public class ExecutionOptions { }
public class SchedulerConfiguration { }
public class SchedulerOptions { }
public abstract class TaskTriggerConfigurationBase { }
public class FileChangesTaskTriggerConfiguration : TaskTriggerConfigurationBase { }
public class ScheduledTaskTriggerConfiguration : TaskTriggerConfigurationBase { }
