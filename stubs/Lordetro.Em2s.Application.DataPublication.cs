// Stand-in for the EM2S data publication module (Lordetro.Em2s.Application.DataPublication).
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.DataPublication;

[ApplicationModule("DataPublication")]
public class DataPublicationModule : ModuleBase { }
