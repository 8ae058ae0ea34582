/*
 * Checks that a freshly started host answers its health endpoint with status 200 and the plain
 * body Healthy.
 */
using System.Net;

namespace Lordetro.Em2s.Application.Foundation.Tests;

public class StartupTests
{
    [Fact]
    public async Task Health_answers_healthy_once_the_runtime_started()
    {
        await using var host = await Em2sTestHost.StartAsync();

        var response = await host.GetAsync("/health");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("Healthy", await response.Content.ReadAsStringAsync());
    }
}
