// Stand-in for the EM2S base entities module (Lordetro.Em2s.Application.Entities).
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace Lordetro.Em2s.Application.Entities;

[ApplicationModule("BaseEntities")]
public class BaseEntitiesModule : ModuleBase { }

public class SingletonEntityConfigurationVersionValidator { }

public class EntitiesFeatureOptions
{
    public EntitiesFeatureOptions RegisterEntitiesQueryHandlerFromAssemblyContainingType<T>() => this;
}

public static class EntitiesFeatureExtensions
{
    public static RuntimeInitializationFeatures Entities(this RuntimeInitializationFeatures features, Action<EntitiesFeatureOptions> configure) => features;
}
