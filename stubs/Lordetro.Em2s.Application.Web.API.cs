// Stand-in for the EM2S web API module (Lordetro.Em2s.Application.Web.API).
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Web.API;

[ApplicationModule("WebApi")]
public class WebApiModule : ModuleBase { }
