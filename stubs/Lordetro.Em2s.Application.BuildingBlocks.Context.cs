// Stand-in for the EM2S building blocks' context namespace (Lordetro.Em2s.Application.BuildingBlocks.Context), only imported by the files.
namespace Lordetro.Em2s.Application.BuildingBlocks.Context;

public static class BuildingBlocksContext { }
