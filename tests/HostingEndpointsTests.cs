/*
 * Calls the platform's built-in HTTP endpoints on a running test host and checks their answers.
 * The endpoints covered are version, the header echo with redaction, and the configuration debug
 * view with its role check. The identity settings are checked for direct and forwarded requests,
 * along with the JSON error answer when the authority is empty, and so is the federated modules
 * manifest. Anonymous calls go through host.Client, or through GetAsync without a token.
 * Authenticated calls carry bearer tokens from Em2sTestHost.Token with the roles under test.
 */
using System.Net;
using System.Text.Json;
using Lordetro.Em2s.Application.Authorization;

namespace Lordetro.Em2s.Application.Foundation.Tests;

public class HostingEndpointsTests
{
    [Fact]
    public async Task Version_needs_an_authenticated_user_and_gives_the_application_versions()
    {
        await using var host = await Em2sTestHost.StartAsync();

        // Without a token the version endpoint must answer 401. A signed-in user with no role then
        // gets both version strings.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync("api/em2s.platform/info/version")).StatusCode);

        var response = await host.GetAsync("api/em2s.platform/info/version", Em2sTestHost.Token("alice"));
        using var version = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        // GetProperty throws when the property is missing, so these lines also pin the camel-case
        // JSON names fileVersion and productVersion.
        Assert.False(string.IsNullOrEmpty(version.RootElement.GetProperty("fileVersion").GetString()));
        Assert.False(string.IsNullOrEmpty(version.RootElement.GetProperty("productVersion").GetString()));
    }

    [Fact]
    public async Task Headers_outside_the_allowed_list_are_redacted()
    {
        await using var host = await Em2sTestHost.StartAsync();
        var request = new HttpRequestMessage(HttpMethod.Get, "api/em2s.platform/info/headers");
        request.Headers.Add("X-Secret", "s3cr3t");
        request.Headers.Add("User-Agent", "tests");

        var text = await (await host.Client.SendAsync(request)).Content.ReadAsStringAsync();

        // X-Secret's value must come back replaced by [Redacted], while User-Agent is echoed as
        // sent, each header written as "Name: value".
        Assert.Contains("X-Secret: [Redacted]", text);
        Assert.Contains("User-Agent: tests", text);
    }

    [Fact]
    public async Task Configuration_debug_view_is_granted_to_platform_operators_only()
    {
        await using var host = await Em2sTestHost.StartAsync();
        const string path = "api/em2s.platform/info/configuration-debug-view";

        // There are three callers: an anonymous one must get 401, and a token with only the User
        // role must get 403. A PlatformOperator token gets the debug view, whose text must contain
        // ApplicationName.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync(path)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync(path, Em2sTestHost.Token("bob", PlatformRoles.User))).StatusCode);
        var response = await host.GetAsync(path, Em2sTestHost.Token("carol", PlatformRoles.PlatformOperator));
        Assert.Contains("ApplicationName", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Identity_settings_give_the_authority_mapped_to_the_forwarded_origin()
    {
        // The authority is set directly, and one mapping is given as element 0 of
        // Identity:MappedAuthorities. The mapping pairs an origin with the authority to hand out
        // for it.
        await using var host = await Em2sTestHost.StartAsync(
            "--Identity:Authority=http://identity.local/",
            "--Identity:MappedAuthorities:0:Origin=https://portal.example",
            "--Identity:MappedAuthorities:0:Authority=https://identity.portal.example/");

        using var direct = JsonDocument.Parse(await host.Client.GetStringAsync("api/em2s.platform/identitysettings"));
        Assert.Equal("http://identity.local/", direct.RootElement.GetProperty("authority").GetString());
        // The expected em2s.web is what IdentityApplicationInfo.Get gives for the application name
        // em2s.
        Assert.Equal("em2s.web", direct.RootElement.GetProperty("clientId").GetString());

        var request = new HttpRequestMessage(HttpMethod.Get, "api/em2s.platform/identitysettings");
        request.Headers.Add("X-Forwarded-Host", "portal.example");
        request.Headers.Add("X-Forwarded-Proto", "https");
        using var mapped = JsonDocument.Parse(await (await host.Client.SendAsync(request)).Content.ReadAsStringAsync());
        Assert.Equal("https://identity.portal.example/", mapped.RootElement.GetProperty("authority").GetString());
    }

    [Fact]
    public async Task Identity_settings_without_authority_answer_the_json_error_and_log_it()
    {
        // An empty value on the command line clears Identity:Authority for this host.
        await using var host = await Em2sTestHost.StartAsync("--Identity:Authority=");
        // Console output is captured only around the request and restored in finally, so a failing
        // call still puts the process console back. The last assertion depends on the error being
        // written to the console during the request.
        var console = Console.Out;
        using var log = new StringWriter();
        Console.SetOut(log);
        HttpResponseMessage response;
        try
        {
            response = await host.GetAsync("api/em2s.platform/identitysettings");
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        using var error = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        Assert.Contains("Authority", error.RootElement.GetProperty("error").GetString());
        // The detail field must be exactly "--".
        Assert.Equal("--", error.RootElement.GetProperty("detail").GetString());
        Assert.Contains("Error logged from the Exception handler", log.ToString());
    }

    [Fact]
    public async Task Federated_modules_manifest_lists_the_bundles_modules_registered()
    {
        await using var host = await Em2sTestHost.StartWithModulesAsync("TestModule");

        using var manifest = JsonDocument.Parse(await host.Client.GetStringAsync("api/em2s.platform/federated-modules-manifest"));

        // The manifest is keyed by remote name, and its testModule entry must give testModule as
        // its remoteName.
        Assert.Equal("testModule", manifest.RootElement.GetProperty("testModule").GetProperty("remoteName").GetString());
    }
}
