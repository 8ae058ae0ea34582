/*
 * Holds the constant group name string for the identity settings API.
 */
namespace Lordetro.Em2s.Application.Foundation.Hosting;

internal static class ApiGroupNames
{
    public const string IdentitySettingsV1 = "em2s.identity-settings.v1";
}
