// Stand-in for the EM2S identity server client (Lordetro.Em2s.Identity): the identity server is not rebuilt, so bearer tokens are checked against the signing key set in Identity:SigningKey instead of the server's published keys.
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

namespace Lordetro.Em2s.Identity;

public class IdentityServerResourceOptions
{
    public Uri Authority { get; set; }
    public string ApplicationName { get; set; }
    public string SigningKey { get; set; }
}

public class IdentityApplicationInfo
{
    public string WebClientId { get; init; }
    public string ApiResourceScopeName { get; init; }

    public static IdentityApplicationInfo Get(string applicationName) =>
        new() { WebClientId = $"{applicationName}.web", ApiResourceScopeName = $"{applicationName}.api" };
}

public static class IdentityExtensions
{
    const string SectionKey = "Identity";

    public static IdentityApplicationInfo GetIdentityApplicationInfo(this IConfiguration configuration) =>
        IdentityApplicationInfo.Get(configuration[$"{SectionKey}:ApplicationName"]);

    public static IServiceCollection AddEm2sIdentityResource(this IServiceCollection services, IConfiguration configuration)
    {
        var options = configuration.GetSection(SectionKey).Get<IdentityServerResourceOptions>() ?? new IdentityServerResourceOptions();
        services.AddSingleton(options);
        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
                .AddJwtBearer(bearer =>
                {
                    bearer.MapInboundClaims = false;
                    bearer.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuer = false,
                        ValidateAudience = false,
                        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(options.SigningKey ?? string.Empty)),
                        NameClaimType = "name",
                        RoleClaimType = "role"
                    };
                });
        return services;
    }
}
