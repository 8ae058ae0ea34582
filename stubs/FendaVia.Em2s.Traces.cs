// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Traces namespace (not available as a package).
namespace FendaVia.Em2s.Traces;

public class TimeSeriesActivitySourcePublisher { }
