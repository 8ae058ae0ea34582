/*
 * Exposes the federated module bundles, keyed by remote name, through an anonymous GET endpoint
 * that returns whatever the injected provider holds.
 */
using Lordetro.Em2s.Application.Modularity.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Lordetro.Em2s.Application.Hosting;

[ApiController]
[AllowAnonymous]
[Route("api/em2s.platform/federated-modules-manifest")]
public class FederatedModulesManifestController(IFederatedModulesManifestProvider registrar) : ControllerBase
{
    [HttpGet]
    public IReadOnlyDictionary<string, FederatedModuleBundle> Get()
    {
        return registrar.Get();
    }
}
