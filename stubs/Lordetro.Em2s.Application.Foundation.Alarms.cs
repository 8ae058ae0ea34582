// Stand-in for the alarm manager options of the EM2S application (Lordetro.Em2s.Application.Foundation.Alarms), here because the runtime initialization context names it.
using FendaVia.Em2s.Alarms;

namespace Lordetro.Em2s.Application.Foundation.Alarms;

public class RuntimeAlarmManagerOptions : AlarmManagerOptions { }
