// Stand-in for the EM2S audit log library (Lordetro.Em2s.Application.Audit).
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Audit;

public static class AuditExtensions
{
    public static IServiceCollection AddAuditLog(this IServiceCollection services) => services;
    public static RuntimeInitializationContext RegisterConfigurationVersionAuditLogTypes(this RuntimeInitializationContext context) => context;
}
