// Replacement for the SerilogTraceListener package (not served here): writes trace source output into Serilog.
using System.Diagnostics;
using Serilog;
using Serilog.Events;

namespace SerilogTraceListener;

public class SerilogTraceListener(string name) : TraceListener(name)
{
    readonly ILogger logger = Log.ForContext(Serilog.Core.Constants.SourceContextPropertyName, name);

    public override void Write(string message) => logger.Information("{TraceMessage}", message);

    public override void WriteLine(string message) => Write(message);

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) =>
        logger.Write(ToLevel(eventType), "{TraceMessage}", message);

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args) =>
        TraceEvent(eventCache, source, eventType, id, args == null ? format : string.Format(format, args));

    static LogEventLevel ToLevel(TraceEventType eventType) => eventType switch
    {
        TraceEventType.Critical => LogEventLevel.Fatal,
        TraceEventType.Error => LogEventLevel.Error,
        TraceEventType.Warning => LogEventLevel.Warning,
        TraceEventType.Information => LogEventLevel.Information,
        _ => LogEventLevel.Verbose
    };
}
