// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Execution.Triggers.TimeSeriesChange namespace (not available as a package).
namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;

public class CalmStrategyConfiguration { }
public class ImmediateStrategyConfiguration { }
public class TimeSeriesChangeEventHandler { }
public class TimeSeriesChangeStrategyConfiguration { }
public class TimeSeriesChangeTaskTriggerConfiguration { }
public interface ITimeSeriesChangeEventPublisher { }
public interface ITimeSeriesChangeEventService { }
public class TimeSeriesChangeEventMonitoringService : ITimeSeriesChangeEventService, ITimeSeriesChangeEventPublisher { }
