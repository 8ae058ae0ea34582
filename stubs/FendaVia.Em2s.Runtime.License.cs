// Stand-in for the EM2S runtime engine's FendaVia.Em2s.Runtime.License namespace (not available as a package); the licence check always refuses.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime.License;

public interface ILicenseInfoProvider { }
public class LicenseInfoProvider : ILicenseInfoProvider { }
public class LicenseOptions { }

public static class LicenseExtensions
{
    public static IServiceCollection AddLicenseExpirationWatchdog(this IServiceCollection services) => services;
}

// Stands in for the licence server: no licence is ever valid, so every guarded action is refused.
public class LicenseCheckerFilter : IActionFilter
{
    public void OnActionExecuting(ActionExecutingContext context)
        => context.Result = new ObjectResult("No valid licence") { StatusCode = StatusCodes.Status403Forbidden };

    public void OnActionExecuted(ActionExecutedContext context) { }
}
