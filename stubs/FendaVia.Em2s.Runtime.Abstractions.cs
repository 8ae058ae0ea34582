// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Runtime.Abstractions namespace (not available as a package).
namespace FendaVia.Em2s.Runtime.Abstractions;

public interface IRuntimeComponent { }
