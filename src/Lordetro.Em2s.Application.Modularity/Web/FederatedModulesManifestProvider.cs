/*
 * Keeps a thread-safe registry of federated module bundles keyed by remote name. Registration
 * rejects duplicates, and reads return the live dictionary, so later registrations show up too.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace Lordetro.Em2s.Application.Modularity.Web;

public class FederatedModulesManifestProvider : IFederatedModulesManifestProvider
{
    private readonly ConcurrentDictionary<string, FederatedModuleBundle> bundles = new();

    public void Register(FederatedModuleBundle bundle)
    {
        // TryAdd fails when the remote name is already present, so a second bundle under that name
        // throws.
        var addResult = bundles.TryAdd(bundle.RemoteName, bundle);
        if (!addResult)
        {
            throw new InvalidOperationException("Federated module bundle already registered: " +
                                                bundle.RemoteName);
        }
    }

    public IReadOnlyDictionary<string, FederatedModuleBundle> Get()
    {
        return bundles;
    }
}
