// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Publication.Timeseries namespace (not available as a package).
namespace FendaVia.Em2s.Publication.Timeseries;

public abstract class TimeSeriesPublisherBase : EntityBase { }
