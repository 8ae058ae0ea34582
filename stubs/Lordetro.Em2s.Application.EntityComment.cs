// Stand-in for the EM2S entity comment library (Lordetro.Em2s.Application.EntityComment).
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.EntityComment;

public static class EntityCommentExtensions
{
    public static IServiceCollection AddEntityComment(this IServiceCollection services, IConfiguration configuration) => services;
    public static RuntimeInitializationContext RegisterEntityCommentAuditLogTypes(this RuntimeInitializationContext context) => context;
}
