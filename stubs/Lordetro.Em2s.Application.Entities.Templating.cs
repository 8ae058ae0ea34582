// Stand-in for the EM2S entity templating library (Lordetro.Em2s.Application.Entities.Templating).
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Entities.Templating;

public interface IHierarchyTemplatingQueryService { }
public class HierarchyTemplatingQueryService : IHierarchyTemplatingQueryService { }

public static class EntityTemplatingExtensions
{
    public static IServiceCollection AddEntityTemplating(this IServiceCollection services) => services;
}
