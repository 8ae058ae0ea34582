using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Foundation.Hosting
{
    public static class ForwardedHeadersExtensions
    {
        /// <summary>
        /// Adds the services for forward headers configuration.
        /// </summary>
        /// <remarks>
        /// That is equivalent to adding configure action for 
        /// <see cref="ForwardedHeadersOptions"/> and apply
        /// a specific configuration.
        /// </remarks>
        /// <param name="services">The service collection.</param>
        /// <param name="configuration">The configuration.</param>
        /// <returns>The service collection for chaining.</returns>
        public static IServiceCollection ConfigureForwardedHeadersOptions(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            services.Configure<ForwardedHeadersOptions>(options =>
            {
                // Forward all headers to get client ip address and keep scheme if EM2S server/s is/are destined for reverse proxy/s
                options.ForwardedHeaders = ForwardedHeaders.All;

                var forwardingConfiguration = configuration.GetSection("Hosting:ForwardedHeaders");

                if (forwardingConfiguration.Exists())
                {
                    var proxyAddresses = forwardingConfiguration.GetSection("KnownProxies").Get<string[]>() ?? Array.Empty<string>();

                    foreach (var address in proxyAddresses)
                    {
                        if (IPAddress.TryParse(address, out IPAddress ip))
                        {
                            options.KnownProxies.Add(ip);
                        }
                    }

                    if (forwardingConfiguration.GetSection("ForwardLimit").Exists())
                    {
                        options.ForwardLimit = forwardingConfiguration.GetValue<int?>("ForwardLimit");
                    }

                    var knownNetworks = forwardingConfiguration.GetSection("KnownNetworks").Get<string[]>() ?? Array.Empty<string>();

                    foreach (var network in knownNetworks)
                    {
                        var networkParts = network.Split('/');
                        if (networkParts.Length == 2 && IPAddress.TryParse(networkParts[0], out IPAddress address) && int.TryParse(networkParts[1], out int prefixLength))
                        {
                            options.KnownNetworks.Add(new Microsoft.AspNetCore.HttpOverrides.IPNetwork(address, prefixLength));
                        }
                    }
                }
            });

            return services;
        }
    }
}
