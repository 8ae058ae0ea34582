using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Lordetro.Em2s.Application.Foundation;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Lordetro.Em2s.Application.Foundation.Tests;

/// <summary>The program started in-process the way Program does, on a free local port.</summary>
public sealed class Em2sTestHost : IAsyncDisposable
{
    /// <summary>
    /// This key is 49 ASCII characters, which is 392 bits. That is above the 256 bits
    /// Microsoft.IdentityModel requires for an HMAC-SHA256 key.
    /// </summary>
    public const string SigningKey = "em2s-development-signing-key-change-me-0123456789";

    /// <summary>
    /// The path goes three levels up from AppContext.BaseDirectory and then into
    /// TestModule/bin/module. GetFullPath collapses the .. segments into an absolute path.
    /// </summary>
    public static readonly string ModulesLocation = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../TestModule/bin/module"));

    Em2sTestHost(IHost host)
    {
        Host = host;
        // With port 0 the OS picks the port, so the real address is read back from
        // IServerAddressesFeature. First throws if the server lists no address.
        var address = host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        Client = new HttpClient { BaseAddress = new Uri(address) };
    }

    public IHost Host { get; }
    public HttpClient Client { get; }
    public T Get<T>() => Host.Services.GetRequiredService<T>();

    /// <summary>
    /// Caller arguments follow --urls. Command-line configuration keeps the last value of a
    /// repeated key, so args can override the address.
    /// </summary>
    public static async Task<Em2sTestHost> StartAsync(params string[] args) =>
        new(await Em2sApplication.StartAsync<Em2sStartup>(ApplicationStartOptions.Create(["--urls", "http://127.0.0.1:0", .. args], blockUntilApplicationShutDown: false)));

    public static Task<Em2sTestHost> StartWithModulesAsync(string modules, params string[] args) =>
        StartAsync(["--modules-locations", ModulesLocation, "--modules", modules, .. args]);

    /// <summary>
    /// Each token has a name claim, one role claim per role, and a one-hour expiry. It has no
    /// issuer and no audience.
    /// </summary>
    public static string Token(string user, params string[] roles)
    {
        var claims = new List<Claim> { new("name", user) };
        claims.AddRange(roles.Select(r => new Claim("role", r)));
        var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(SigningKey)), SecurityAlgorithms.HmacSha256);
        return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims, expires: DateTime.UtcNow.AddHours(1), signingCredentials: credentials));
    }

    /// <summary>
    /// A null token sends the request anonymously, which the tests use to check 401 answers.
    /// </summary>
    public Task<HttpResponseMessage> GetAsync(string path, string token = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        return Client.SendAsync(request);
    }

    /// <summary>
    /// The client is disposed first. StopAsync runs the host's shutdown before Dispose releases its
    /// services.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Client.Dispose();
        await Host.StopAsync();
        Host.Dispose();
    }
}
