/*
 * Middleware that copies an access_token query value into a Bearer Authorization header when the
 * request has none, then passes the request on so token authentication can read it.
 */
using Microsoft.AspNetCore.Http;
using System.Diagnostics.CodeAnalysis;

// temporary to retieve workflowSignalr https://github.com/dotnet/aspnetcore/issues/4561
namespace Lordetro.Em2s.Application.SignalR;

[ExcludeFromCodeCoverage]
internal class SignalrAccessTokenQueryExtractorMiddleware
{
    private readonly RequestDelegate next;

    public SignalrAccessTokenQueryExtractorMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    public Task Invoke(HttpContext context)
    {
        // When an Authorization header already exists, it is kept and any query token is ignored.
        if (!context.Request.Headers.Authorization.Any())
        {
            var accessToken = context.Request.Query["access_token"];
            if (!string.IsNullOrEmpty(accessToken))
            {
                context.Request.Headers.Authorization = $"Bearer {accessToken}";
            }
        }

        return next.Invoke(context);
    }
}
