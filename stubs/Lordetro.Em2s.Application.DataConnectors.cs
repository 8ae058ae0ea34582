// Stand-in for the EM2S data connectors module (Lordetro.Em2s.Application.DataConnectors).
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.DataConnectors;

[ApplicationModule("DataConnectors")]
public class DataConnectorsModule : ModuleBase { }
