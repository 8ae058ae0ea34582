/*
 * Copies the request's user onto Thread.CurrentPrincipal before passing the request on to the next
 * middleware.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Lordetro.Em2s.Application.Foundation.Hosting
{
    internal class ThreadPrincipalMiddleware
    {
        private readonly RequestDelegate next;

        public ThreadPrincipalMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        public Task InvokeAsync(HttpContext context)
        {
            // This is set before next runs, so downstream code reading Thread.CurrentPrincipal
            // sees this request's user.
            Thread.CurrentPrincipal = context.User;
            return next.Invoke(context);
        }
    }
}
