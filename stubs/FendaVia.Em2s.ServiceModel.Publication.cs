// Stand-in for the EM2S runtime engine's FendaVia.Em2s.ServiceModel.Publication namespace (not available as a package).
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.ServiceModel.Publication;

public static class PublicationServiceCollectionExtensions
{
    public static IServiceCollection AddPublicationServices(this IServiceCollection services) => services;
}
