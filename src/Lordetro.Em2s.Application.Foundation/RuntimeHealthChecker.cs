/*
 * Blocks requests based on the EM2S runtime status: it answers 500 when the runtime is faulted and
 * 503 while it is in any state other than started or stopped. Otherwise the request passes on.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Foundation;

public class RuntimeHealthChecker
{
    private readonly RequestDelegate next;
    private readonly IEm2sRuntime runtime;

    public RuntimeHealthChecker(RequestDelegate next, IEm2sRuntime runtime)
    {
        this.next = next;
        this.runtime = runtime;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        if (runtime.Status == RuntimeStatus.Faulted)
        {
            context.Response.StatusCode = StatusCodes.Status500InternalServerError;
            await context.Response.WriteAsync("Runtime is faulted.");

            return;
        }

        // A stopped runtime still lets requests through; only statuses in between, such as one
        // still starting, get the retry message.
        if (runtime.Status != RuntimeStatus.Started && runtime.Status != RuntimeStatus.Stopped)
        {
            context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
            await context.Response.WriteAsync(
                "Runtime not started. Please try again in a few moment.");

            return;
        }

        await next(context);
    }
}
