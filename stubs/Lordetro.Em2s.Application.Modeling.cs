// Stand-in for the EM2S modeling namespace (Lordetro.Em2s.Application.Modeling), only imported by the files.
namespace Lordetro.Em2s.Application.Modeling;

public static class Modeling { }
