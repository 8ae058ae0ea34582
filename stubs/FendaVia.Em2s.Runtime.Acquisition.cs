// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Runtime.Acquisition namespace (not available as a package).
namespace FendaVia.Em2s.Runtime.Acquisition;

public class AcquisitionOptions { }
