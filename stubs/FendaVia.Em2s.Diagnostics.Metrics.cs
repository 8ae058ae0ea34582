// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Diagnostics.Metrics namespace (not available as a package).
namespace FendaVia.Em2s.Diagnostics.Metrics;

public class ComputeManagerInstrumentation { }
