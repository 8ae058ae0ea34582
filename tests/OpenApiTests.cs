/*
 * Fetches the generated OpenAPI documents from a running host. The identity settings document must
 * hold only its own path, plus an OAuth2 authorization-code flow that points at the configured
 * authority. The public configuration document and its UI page must exist only when the PublicApi
 * feature is on.
 */
using System.Net;
using System.Text.Json;

namespace Lordetro.Em2s.Application.Foundation.Tests;

public class OpenApiTests
{
    [Fact]
    public async Task The_identity_settings_document_lists_its_operation_with_the_authority_oauth2_urls()
    {
        await using var host = await Em2sTestHost.StartAsync("--Identity:Authority=http://identity.local/");

        using var document = JsonDocument.Parse(await host.Client.GetStringAsync("swagger/em2s.identity-settings.v1/swagger.json"));

        // Assert.Equal on the sequence requires exactly one path, spelled with this casing of
        // IdentitySettings.
        Assert.Equal(["/api/em2s.platform/IdentitySettings"], document.RootElement.GetProperty("paths").EnumerateObject().Select(p => p.Name));
        var flow = document.RootElement.GetProperty("components").GetProperty("securitySchemes").GetProperty("oauth2").GetProperty("flows").GetProperty("authorizationCode");
        Assert.Equal("http://identity.local/connect/authorize", flow.GetProperty("authorizationUrl").GetString());
        Assert.Equal("http://identity.local/connect/token", flow.GetProperty("tokenUrl").GetString());
    }

    [Fact]
    public async Task The_public_document_is_served_only_with_the_public_api_feature()
    {
        const string path = "swagger.public/public.configuration.v1/swagger.json";
        await using (var host = await Em2sTestHost.StartAsync())
        {
            // Without the PublicApi flag, the public document path must give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync(path)).StatusCode);
        }

        await using (var host = await Em2sTestHost.StartAsync("--FeatureManagement:PublicApi=true"))
        {
            using var document = JsonDocument.Parse(await host.Client.GetStringAsync(path));
            Assert.Equal("EM2S Configuration Public API", document.RootElement.GetProperty("info").GetProperty("title").GetString());
            Assert.Equal(HttpStatusCode.OK, (await host.GetAsync("swagger.public/index.html")).StatusCode);
        }
    }
}
