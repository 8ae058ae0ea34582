/*
 * Maps entity type T to a CSS class in the registered icon container and returns the builder for
 * chaining. GetRequiredService throws if no container is registered.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Configuration.Services;

public static class EntitiesIconApplicationBuilderExtensions
{
    public static IApplicationBuilder RegisterIconCssClass<T>(this IApplicationBuilder app, string cssClass)
    {
        app.ApplicationServices.GetRequiredService<IEntitiesIconCssClassContainer>().RegisterIconCssClass(typeof(T), cssClass);
        return app;
    }
}
