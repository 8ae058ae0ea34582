// Stand-in for the EM2S notification library (Lordetro.Em2s.Application.Notification).
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Notification;

public static class NotificationExtensions
{
    public static IServiceCollection AddDefaultNotificationTemplate(this IServiceCollection services) => services;
}
