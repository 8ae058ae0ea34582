// Stand-in for the EM2S runtime engine's FendaVia.Em2s.TimeSeries.Sql namespace (not available as a package).
namespace FendaVia.Em2s.TimeSeries.Sql;

public class SqlTimeSeriesPerformanceInstrumentation { }
