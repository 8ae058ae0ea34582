// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Alarms namespace (not available as a package).
namespace FendaVia.Em2s.Alarms;

public interface IAlarmManager { }
public interface IAlarmListener { }
public class AlarmManager : IAlarmManager { }
public class AlarmManagerOptions { }
public class ThresholdAlarmCondition { }
