/*
 * Chooses the identity authority for a request. It uses the first mapped authority whose origin
 * matches the request's scheme, host and port, and otherwise falls back to the configured default
 * authority.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Options;
using Lordetro.Em2s.Application.Foundation.Configuration;
using Lordetro.Em2s.Identity;

namespace Lordetro.Em2s.Application.Foundation.Hosting
{
    public class IdentityAuthorityResolver : IIdentityAuthorityResolver
    {
        private IdentityServerResourceOptions _identityServerResourceOptions;
        private IOptions<MappedAuthoritySettings> _mappedAuthoritySettings;

        public IdentityAuthorityResolver(IdentityServerResourceOptions identityServerResourceOptions, IOptions<MappedAuthoritySettings> mappedAuthoritySettings)
        {
            _identityServerResourceOptions = identityServerResourceOptions;
            _mappedAuthoritySettings = mappedAuthoritySettings;
        }
        public Uri GetAuthority(HttpRequest request)
        {
            if (TryGetAuthority(request, out var authority))
            {
                return authority;
            }

            // Reached only when no mapping matched, including when the mapping list is empty.
            return _identityServerResourceOptions.Authority!;
        }

        private static bool IsUriMatching(Uri requestUri, MappedAuthority u)
        {
            return Uri.Compare(requestUri, u.Origin, UriComponents.Scheme | UriComponents.Host | UriComponents.StrongPort, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private bool TryGetAuthority(HttpRequest request, out Uri? authority)
        {
            // The display URL is rebuilt from the request's scheme, host, path and query.
            var requestUri = new Uri(request.GetDisplayUrl());
            // Mappings are checked in configured order, and the first match wins.
            var mapping = _mappedAuthoritySettings.Value.MappedAuthorities
                .FirstOrDefault(u => IsUriMatching(requestUri, u));
            if (mapping == null)
            {
                authority = null;
                return false;
            }

            authority = mapping.Authority;
            return true;
        }
    }
}
