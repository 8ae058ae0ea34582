// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Runtime.Services namespace (not available as a package).
namespace FendaVia.Em2s.Runtime.Services;

public interface IScheduler { }
public interface IRuntimeScheduler : IScheduler { }
public class RuntimeScheduler : IRuntimeScheduler { }
public interface ITaskInstanceFactory { }
public class TaskInstanceFactory : ITaskInstanceFactory { }
