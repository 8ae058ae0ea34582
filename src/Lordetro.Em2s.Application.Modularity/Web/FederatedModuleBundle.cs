/*
 * A bundle must get its RemoteName when created. Providers register bundles and return them as a
 * read-only map keyed by string.
 */
namespace Lordetro.Em2s.Application.Modularity.Web;

public class FederatedModuleBundle
{
    public required string RemoteName { get; init; }
}

public interface IFederatedModulesManifestProvider
{
    void Register(FederatedModuleBundle bundle);

    IReadOnlyDictionary<string, FederatedModuleBundle> Get();
}
