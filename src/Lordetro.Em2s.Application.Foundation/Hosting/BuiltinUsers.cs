using System.Security.Claims;

namespace Lordetro.Em2s.Application.Foundation.Hosting
{
    public static class BuiltinUsers
    {
        static BuiltinUsers()
        {
            // name and nameIdentifier in http://schemas.xmlsoap.org/ws/2005/05/identity/claims namespace to meet tenant claims resolving for system priviledged actions
            Em2sSystem = new ClaimsPrincipal(new ClaimsIdentity(new Claim[]{
                new Claim(ClaimTypes.Name, "EM2S"),
                new Claim(ClaimTypes.NameIdentifier, "EM2S")
            }));
        }

        /// <summary>
        /// Gets the EM2S system user.
        /// </summary>
        public static System.Security.Principal.IPrincipal Em2sSystem { get; }
    }
}
