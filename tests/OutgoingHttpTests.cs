/*
 * Checks that HTTP clients from the host's IHttpClientFactory go through the proxy set under
 * Proxy:*, and that Hosting:UrlPrefix moves the API and the swagger redirect under a path base. A
 * raw TCP listener plays the proxy: it reads one request per connection and records it. It then
 * answers either 200 with the body proxied, or 407 asking for Basic credentials. The host name
 * upstream.test never has to resolve, because a client using a proxy sends the absolute URI to the
 * proxy instead of connecting itself.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Lordetro.Em2s.Application.Foundation.Tests;

public class OutgoingHttpTests
{
    /// <summary>A local proxy: asks for credentials when it is told to, then answers "proxied"; records what it received.</summary>
    sealed class LocalProxy : IDisposable
    {
        /// <summary>
        /// Port 0 on loopback lets the OS choose the port, and Port reads the bound port back after
        /// Start.
        /// </summary>
        readonly TcpListener listener = new(IPAddress.Loopback, 0);
        public readonly List<string> Requests = [];

        public LocalProxy(bool askForCredentials)
        {
            listener.Start();
            // The accept loop is fire-and-forget. It runs until Dispose stops the listener and the
            // pending AcceptTcpClientAsync fails.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await listener.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    var buffer = new byte[8192];
                    // Only the first read, up to 8192 bytes, is recorded as the request.
                    var request = Encoding.ASCII.GetString(buffer, 0, await stream.ReadAsync(buffer));
                    lock (Requests) Requests.Add(request);
                    // With askForCredentials set, a request passes only once it carries
                    // Proxy-Authorization. The 407 answer with Proxy-Authenticate: Basic makes the
                    // client retry with its proxy credentials.
                    var authorized = !askForCredentials || request.Contains("Proxy-Authorization:");
                    var response = authorized
                        ? "HTTP/1.1 200 OK\r\nContent-Length: 7\r\nConnection: close\r\n\r\nproxied"
                        : "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(response));
                }
            });
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Dispose() => listener.Stop();
    }

    [Fact]
    public async Task Outgoing_clients_go_through_the_configured_proxy()
    {
        using var proxy = new LocalProxy(askForCredentials: false);
        await using var host = await Em2sTestHost.StartAsync("--Proxy:Enabled=true", "--Proxy:Host=127.0.0.1", $"--Proxy:Port={proxy.Port}");

        var answer = await host.Get<IHttpClientFactory>().CreateClient().GetStringAsync("http://upstream.test/resource");

        Assert.Equal("proxied", answer);
        // Single asserts that exactly one request reached the proxy, and that it used the
        // absolute-form request line a client sends to a proxy.
        Assert.StartsWith("GET http://upstream.test/resource HTTP/1.1", proxy.Requests.Single());
    }

    [Fact]
    public async Task Outgoing_clients_send_the_proxy_credentials_once_the_proxy_asks()
    {
        using var proxy = new LocalProxy(askForCredentials: true);
        await using var host = await Em2sTestHost.StartAsync("--Proxy:Enabled=true", "--Proxy:Host=127.0.0.1", $"--Proxy:Port={proxy.Port}", "--Proxy:User=em2s", "--Proxy:Password=secret");

        var answer = await host.Get<IHttpClientFactory>().CreateClient().GetStringAsync("http://upstream.test/resource");

        Assert.Equal("proxied", answer);
        // Last is checked because the first attempt goes out without credentials and gets 407. The
        // retry must carry Basic with the base64 of user and password joined by a colon.
        Assert.Contains("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("em2s:secret")), proxy.Requests.Last());
    }

    [Fact]
    public async Task The_url_prefix_serves_the_api_and_the_swagger_redirect_under_its_path_base()
    {
        await using var host = await Em2sTestHost.StartAsync("--Hosting:UrlPrefix=/em2s");

        var response = await host.GetAsync("em2s/api/em2s.platform/identitysettings");

        // With the prefix, the identity settings route must answer 200 under /em2s.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var swagger = await host.GetAsync("em2s/swagger/unknown");
        // HttpClient follows the redirect, so RequestMessage holds the final URI. An unknown
        // swagger path under the prefix must end at /em2s/swagger/index.html.
        Assert.Equal("/em2s/swagger/index.html", swagger.RequestMessage.RequestUri.AbsolutePath);
    }
}
