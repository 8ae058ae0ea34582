// Stand-in for the EM2S HashiCorp Vault configuration source (Lordetro.Em2s.SecretsManagement.HashiCorpVault); the Vault server is not rebuilt, so no secret is added.
using Microsoft.Extensions.Configuration;

namespace Lordetro.Em2s.SecretsManagement.HashiCorpVault;

public static class HashiCorpVaultConfigurationExtensions
{
    public static IConfigurationBuilder AddHashiCorpVault(this IConfigurationBuilder builder) => builder;
}
