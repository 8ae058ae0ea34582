// Stand-in for the EM2S hierarchy feature (Lordetro.Em2s.Application.Hierarchy).
namespace Lordetro.Em2s.Application.Hierarchy;

public class HierarchyDependencyGraphValidator { }

public class HierarchyFeatureOptions
{
    public HierarchyFeatureOptions RegisterHierarchyNavigationEntity<T>(bool onlyRegisterChildren) => this;
    public HierarchyFeatureOptions RegisterHierarchyRootEntity<T>(bool onlyRegisterChildren) => this;
}

public static class HierarchyFeatureExtensions
{
    public static RuntimeInitializationFeatures Hierarchy(this RuntimeInitializationFeatures features, Action<HierarchyFeatureOptions> configure) => features;
    public static RuntimeInitializationContext RegisterDefaultHierarchyBuilders(this RuntimeInitializationContext context) => context;
}
