// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Hierarchies namespace (not available as a package).
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Hierarchies;

public interface IHierarchyService { }
public class HierarchyService : IHierarchyService { }
public class HierarchyContentProviderFactory { }
public class HierarchyNodeCache { }

public static class HierarchyServiceCollectionExtensions
{
    public static IServiceCollection AddHierarchy(this IServiceCollection services) => services.AddTransient<IHierarchyService, HierarchyService>();
    public static IServiceCollection AddHierarchyFiltering(this IServiceCollection services) => services;
    public static IServiceCollection AddHierarchyDependencyGraph(this IServiceCollection services) => services;
}
