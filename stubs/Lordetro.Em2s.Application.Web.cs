// Stand-in for the EM2S web library (Lordetro.Em2s.Application.Web): feature-flagged controllers and single-page folders served from disk.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;

namespace Lordetro.Em2s.Application.Web;

[AttributeUsage(AttributeTargets.Class)]
public class IsFeatureEnabledAttribute(string featureName) : Attribute
{
    public string FeatureName { get; } = featureName;
}

public static class PhysicalSpaExtensions
{
    public static IApplicationBuilder UsePhysicalSpa(this IApplicationBuilder app, string requestPath, string physicalPath)
    {
        var fileProvider = new PhysicalFileProvider(Path.GetFullPath(physicalPath));
        return app.Map(requestPath, spa =>
        {
            spa.UseDefaultFiles(new DefaultFilesOptions { FileProvider = fileProvider });
            spa.UseStaticFiles(new StaticFileOptions { FileProvider = fileProvider });
        });
    }
}
