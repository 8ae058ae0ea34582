/*
 * Adds the current user's name as a "User" property to the Serilog log context for the rest of the
 * request, then calls the next middleware.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Serilog.Context;

namespace Lordetro.Em2s.Application.Foundation;

[ExcludeFromCodeCoverage]
public class LogUsernameMiddleware
{
    private readonly RequestDelegate next;

    public LogUsernameMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    public Task Invoke(HttpContext context)
    {
        // The value falls back to "?" when there is no user, no identity or no name, so the
        // property is never null.
        LogContext.PushProperty("User", context.User?.Identity?.Name ?? "?");

        return next(context);
    }
}
