// Stand-in for the EM2S building blocks' core namespace (Lordetro.Em2s.Application.BuildingBlocks.Core), only imported by the files.
namespace Lordetro.Em2s.Application.BuildingBlocks.Core;

public static class BuildingBlocksCore { }
