/*
 * For an authenticated user, looks up that user's stored culture settings and sets the thread's UI
 * culture to the saved language code before calling the next middleware. Missing user, settings or
 * language code all leave the culture as it is.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Lordetro.Em2s.Application.Settings;

namespace Lordetro.Em2s.Application.Foundation;

public class RequestCultureMiddleware
{
    private readonly RequestDelegate next;

    public RequestCultureMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    public Task InvokeAsync(HttpContext context, IUserSettingsService userSettingsService)
    {
        var user = context.User?.Identity?.Name;

        if (string.IsNullOrWhiteSpace(user))
        {
            return next(context);
        }

        var userSettings =
            userSettingsService.GetUserSettings(user, UserSettingsCategories.CultureUserSettingsCategories.Id);

        if (userSettings is null)
        {
            return next(context);
        }

        var settings = userSettings.GetSettings<CultureUserSettings>();

        if (string.IsNullOrEmpty(settings.LanguageCode))
        {
            return next(context);
        }

        // An unknown language code makes the CultureInfo constructor throw
        // CultureNotFoundException, which ends the request before next runs.
        var culture = new CultureInfo(settings.LanguageCode);

        // Only the UI culture changes; CurrentCulture, which drives number and date formatting, is
        // left alone.
        Thread.CurrentThread.CurrentUICulture = culture;

        return next(context);
    }
}
