// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Net namespace (not available as a package); the files only import it, so it holds one empty marker type.
namespace FendaVia.Em2s.Net;

public static class NetNamespaceMarker { }
