// Stand-in for the client of the EM2S DSS model runner (Lordetro.Em2s.Dss.Endpoint.Api.Client); the model runner server is not rebuilt.
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Dss.Endpoint.Api.Client;

public static class DssApiClientServiceCollectionExtensions
{
    public static IServiceCollection AddDssApiClientServices(this IServiceCollection services) => services;
}
