// Stand-in for the EM2S OpenAPI library (Lordetro.Em2s.Application.OpenApi): registers the scoped and public OpenAPI documents of modules with NSwag.
using Microsoft.Extensions.DependencyInjection;
using NSwag.AspNetCore;
using NSwag.Generation.AspNetCore;
using NSwag.Generation.Processors;

namespace Lordetro.Em2s.Application.OpenApi;

[AttributeUsage(AttributeTargets.Class)]
public class PublicApiControllerAttribute : Attribute { }

public class OpenApiPublicDocumentRegistration(string documentName, AspNetCoreOpenApiDocumentGeneratorSettings settings)
    : OpenApiDocumentRegistration(documentName, settings);

public class OpenApiOptions(IServiceCollection services)
{
    public OpenApiOptions AddScopedOpenApiDocument<T>(string apiGroupName, string title)
    {
        services.AddOpenApiDocument(settings => Scope(settings, apiGroupName, title));
        return this;
    }

    public OpenApiOptions AddScopedOpenApiPublicDocument<T>(string apiGroupName, string title)
    {
        services.AddSingleton(serviceProvider =>
        {
            var settings = Scope(new AspNetCoreOpenApiDocumentGeneratorSettings(), apiGroupName, title);
            foreach (var processor in serviceProvider.GetServices<IDocumentProcessor>())
            {
                settings.DocumentProcessors.Add(processor);
            }
            return new OpenApiPublicDocumentRegistration(apiGroupName, settings);
        });
        return this;
    }

    static AspNetCoreOpenApiDocumentGeneratorSettings Scope(AspNetCoreOpenApiDocumentGeneratorSettings settings, string apiGroupName, string title)
    {
        settings.DocumentName = apiGroupName;
        settings.ApiGroupNames = [apiGroupName];
        settings.Title = title;
        return settings;
    }
}
