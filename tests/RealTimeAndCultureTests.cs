/*
 * Integration tests that start a test host and check two per-request behaviours: a SignalR client
 * reaching hubs, with the hub user taken from an access_token query value, and an HTTP request
 * answering under the culture stored in a user's settings. Each test starts its own host and
 * disposes it with await using, so no state carries over between tests.
 */
using Lordetro.Em2s.Application.Settings;
using Microsoft.AspNetCore.SignalR.Client;

namespace Lordetro.Em2s.Application.Foundation.Tests;

public class RealTimeAndCultureTests
{
    [Theory]
    [InlineData("hubs/em2s.system-notifications")]
    [InlineData("hubs/em2s.message-area")]
    public async Task A_signalr_client_connects_to_the_core_hubs(string hub)
    {
        await using var host = await Em2sTestHost.StartAsync();
        // The hub path is resolved against the test client's base address, so the connection
        // targets the host started just above.
        await using var connection = new HubConnectionBuilder().WithUrl(new Uri(host.Client.BaseAddress, hub)).Build();

        await connection.StartAsync();

        Assert.Equal(HubConnectionState.Connected, connection.State);
    }

    [Fact]
    public async Task A_token_in_the_access_token_query_becomes_the_hub_user()
    {
        await using var host = await Em2sTestHost.StartWithModulesAsync("TestModule");
        // The token travels in the query string. The module hub carries [Authorize], so this value
        // is what lets the connection through.
        var url = new Uri(host.Client.BaseAddress, "hubs/test-module.user?access_token=" + Em2sTestHost.Token("alice"));
        await using var connection = new HubConnectionBuilder().WithUrl(url).Build();

        await connection.StartAsync();

        Assert.Equal("alice", await connection.InvokeAsync<string>("WhoAmI"));
        await using var anonymous = new HubConnectionBuilder().WithUrl(new Uri(host.Client.BaseAddress, "hubs/test-module.user")).Build();
        // Without the query token the hub refuses the connection, and the client surfaces that as
        // an HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => anonymous.StartAsync());
    }

    [Fact]
    public async Task A_request_runs_under_the_users_stored_culture()
    {
        await using var host = await Em2sTestHost.StartWithModulesAsync("TestModule");
        var settings = (InMemoryUserSettingsService)host.Get<IUserSettingsService>();
        // The cast only succeeds while the host uses the in-memory settings service. That lets the
        // language code be stored for alice before any request is made.
        settings.SaveUserSettings("alice", UserSettingsCategories.CultureUserSettingsCategories.Id, new UserSettings(new CultureUserSettings { LanguageCode = "fr-FR" }));

        var alice = await host.GetAsync("api/test-module/culture", Em2sTestHost.Token("alice"));
        var bob = await host.GetAsync("api/test-module/culture", Em2sTestHost.Token("bob"));

        Assert.Equal("fr-FR", await alice.Content.ReadAsStringAsync());
        // Bob has no stored culture, so his answer shows the French culture comes from alice's
        // settings and not from a host-wide default.
        Assert.NotEqual("fr-FR", await bob.Content.ReadAsStringAsync());
    }
}
