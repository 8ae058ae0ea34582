// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Connectors.Em2sWebApi namespace (not available as a package).
using Microsoft.AspNetCore.Mvc;

namespace FendaVia.Em2s.Connectors.Em2sWebApi;

public class VersionsController : ControllerBase { }
