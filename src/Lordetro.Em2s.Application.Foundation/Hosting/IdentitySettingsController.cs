/*
 * Serves an anonymous GET endpoint that returns the settings a web client needs to sign in. The
 * authority comes from the resolver for each request. The client id and API scope come from the
 * application info looked up by the configured application name.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using FendaVia.Em2s;
using Lordetro.Em2s.Identity;

namespace Lordetro.Em2s.Application.Foundation.Hosting
{
    [Route("api/em2s.platform/[controller]")]
    [ApiController]
    [AllowAnonymous]
    [ApiExplorerSettings(GroupName = ApiGroupNames.IdentitySettingsV1)]
    public class IdentitySettingsController : ControllerBase
    {
        private readonly IdentityServerResourceOptions identityServerResourceOptions;
        private readonly IIdentityAuthorityResolver authorityResolver;

        public IdentitySettingsController(IdentityServerResourceOptions identityServerResourceOptions, IIdentityAuthorityResolver authorityResolver)
        {
            // These checks run at construction, so missing authority or application name settings
            // fail before any request is handled.
            ValidationHelper.IsNotNull(identityServerResourceOptions, nameof(identityServerResourceOptions));
            ValidationHelper.IsNotNull(identityServerResourceOptions.Authority, nameof(identityServerResourceOptions.Authority));
            ValidationHelper.IsNotNullOrWhiteSpace(identityServerResourceOptions.ApplicationName, nameof(identityServerResourceOptions.ApplicationName));

            this.identityServerResourceOptions = identityServerResourceOptions;
            this.authorityResolver = authorityResolver;
        }

        [HttpGet]
        public ActionResult<Configuration.IdentityServerClientOptions> GetIdentitySettings()
        {
            // The web client id and the API scope name used below both come from this lookup by
            // application name.
            var identityApplicationInfo = IdentityApplicationInfo.Get(identityServerResourceOptions.ApplicationName);

            // The authority is resolved for each request, so callers reaching the server through
            // different mapped origins each get their own mapped authority.
            var authority = authorityResolver.GetAuthority(this.HttpContext.Request);

            // The scope string always holds the fixed scopes openid, profile, offline_access and
            // IdentityServerApi, followed by the application's own API scope name.
            var identityServerClientOptions = new Configuration.IdentityServerClientOptions
            {
                Authority = authority,
                ClientId = identityApplicationInfo.WebClientId,
                Scope = $"openid profile offline_access IdentityServerApi {identityApplicationInfo.ApiResourceScopeName}",
            };

            return identityServerClientOptions;
        }
    }
}
