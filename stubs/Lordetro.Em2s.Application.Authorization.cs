// Stand-in for the EM2S platform's authorization library (Lordetro.Em2s.Application.Authorization): roles, profiles, permissions and the [Grant] attribute.
using FendaVia.Em2s;
using Microsoft.AspNetCore.Authorization;

namespace Lordetro.Em2s.Application.Authorization;

public class GrantAttribute : AuthorizeAttribute
{
    public GrantAttribute(params string[] roles) => Roles = string.Join(",", roles);
}

public interface IAuthorizationConfigurationContext
{
    IAuthorizationConfigurationContext AddRole(string name, LocalizableString displayName, params string[] permissions);
    IAuthorizationConfigurationContext AddProfile(string name, LocalizableString displayName, params string[] permissions);
}

public interface IAuthorizationConfiguration : IAuthorizationConfigurationContext { }

public static class PlatformRoles
{
    public const string PlatformOperator = "PlatformOperator";
    public const string Administrator = "Administrator";
    public const string User = "User";
    public const string Configurator = "Configurator";
    public const string ConfigurationViewer = "ConfigurationViewer";
}

public static class PlatformProfiles
{
    public const string Viewer = "Viewer";
    public const string DataManager = "DataManager";
    public const string LocalAdmin = "LocalAdmin";
}

public static class PlatformApplicationPermissions
{
    public const string AccessConfiguratorInEdition = "AccessConfiguratorInEdition";
    public const string ManagerPublicViews = "ManagerPublicViews";
    public const string AccessConfiguratorInReadOnlyMode = "AccessConfiguratorInReadOnlyMode";
}

public static class PlatformHierarchicalPermissions
{
    public const string ViewData = "ViewData";
    public const string DashboardAccess = "DashboardAccess";
    public const string ViewEntityComment = "ViewEntityComment";
    public const string AcquisitionAccess = "AcquisitionAccess";
    public const string TimeSeriesManualDataEntry = "TimeSeriesManualDataEntry";
    public const string DataValidation = "DataValidation";
    public const string DataAdministration = "DataAdministration";
    public const string DashboardEdition = "DashboardEdition";
    public const string WorkspacePublicViewsEdition = "WorkspacePublicViewsEdition";
    public const string ManageEntityComment = "ManageEntityComment";
    public const string ManageUser = "ManageUser";
    public const string ConfigureEntityFromWorkspace = "ConfigureEntityFromWorkspace";
}
