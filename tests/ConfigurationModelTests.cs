/*
 * Starts the application in-process through Em2sTestHost and checks the model it builds at
 * startup: the configuration tree, type and form metadata, entity icons, and the roles and
 * profiles of the authorization configuration. Each test starts its own host and disposes it. Some
 * tests start a second host with a command-line switch to compare what a feature flag adds.
 * Services come from Em2sTestHost.Get and are cast to their concrete classes before their
 * collections are read.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Foundation.Authorization;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;

namespace Lordetro.Em2s.Application.Foundation.Tests;

public class ConfigurationModelTests
{
    [Fact]
    public async Task The_configuration_tree_holds_the_core_nodes_and_publishers_only_with_the_message_bus()
    {
        await using (var host = await Em2sTestHost.StartAsync())
        {
            var tree = (ConfigurationTreeService)host.Get<IConfigurationTreeService>();
            // Single throws when no node or more than one node has the name, so each lookup also
            // asserts that the name is unique in the tree.
            var system = tree.Nodes.Single(n => n.Name == "System");
            var timeZones = (EntityContainerNode)tree.Nodes.Single(n => n.Name == "SystemTimeZone");
            var dimensions = (EntityContainerNode)tree.Nodes.Single(n => n.Name == "Dimensions");

            Assert.Equal("desktop", system.IconCssClass);
            // The time zone container must sit under System, so its ParentId must equal the System
            // node's Id.
            Assert.Equal(system.Id, timeZones.ParentId);
            Assert.Equal("Time zones", timeZones.DisplayName.ToString());
            Assert.Equal(typeof(SystemTimeZone), timeZones.EntityType);
            Assert.False(dimensions.AllowEntityCreation);
            // AssetConnectors must be a child of the Connectors node.
            Assert.Equal(tree.Nodes.Single(n => n.Name == "Connectors").Id, tree.Nodes.Single(n => n.Name == "AssetConnectors").ParentId);
            // Assert.Equal on a sequence compares count and order, so Dimension's hierarchy must
            // allow exactly one child type, Unit.
            Assert.Equal([typeof(Unit)], tree.Hierarchies[typeof(Dimension)].ChildTypes);
            // The default host runs without the message bus flag, so the "Data publishers" node
            // must be absent here.
            Assert.DoesNotContain(tree.Nodes, n => n.Name == "Data publishers");
        }

        // The flag is passed as a command-line switch and appended after the --urls argument that
        // Em2sTestHost adds itself.
        await using (var host = await Em2sTestHost.StartAsync("--FeatureManagement:MessageBus=true"))
        {
            var tree = (ConfigurationTreeService)host.Get<IConfigurationTreeService>();
            Assert.Equal("Publishers", tree.Nodes.Single(n => n.Name == "Data publishers").DisplayName.ToString());
        }
    }

    [Fact]
    public async Task The_startup_check_passes_for_the_core_model_and_its_forms_are_recorded()
    {
        await using var host = await Em2sTestHost.StartAsync();

        // Derived types are read from the model metadata by CLR type, and
        // HourRecurringPeriodConfiguration must be among those of RecurringPeriodConfiguration.
        var recurringPeriod = host.Get<IModelMetadata>().GetTypeMetadata(typeof(RecurringPeriodConfiguration));
        Assert.Contains(typeof(HourRecurringPeriodConfiguration), recurringPeriod.DerivedTypes.Select(t => t.ClrType));

        var forms = (FormMetadataService)host.Get<IFormMetadataService>();
        var timeSeries = forms.Types[typeof(ScalarTimeSeries)];
        // ScalarTimeSeries forms hide fields by default. Source must still be required, and the
        // critical upper threshold field must belong to exactly two groups.
        Assert.Equal(AllFieldsBehavior.Hidden, timeSeries.AllFieldsBehavior);
        Assert.True(timeSeries.Fields.Single(f => f.Name == nameof(ScalarTimeSeries.Source)).Required);
        Assert.True(timeSeries.Fields.Single(f => f.Name == nameof(ScalarTimeSeries.CriticalUpperThresholdTimeSeries)).Groups.Count == 2);
        Assert.True(forms.Types[typeof(Unit)].IsDropDownList);
    }

    [Fact]
    public async Task The_startup_check_fails_for_a_required_abstract_field_without_registered_derived_type()
    {
        // Loading only the AbstractRequiredField module must make the start throw
        // InvalidOperationException. ThrowsAsync checks the exact type, and no host is returned to
        // dispose.
        var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => Em2sTestHost.StartWithModulesAsync("AbstractRequiredField"));

        // The message must quote both names, 'Driver' and 'Pump', including the single quotes.
        Assert.Contains("'Driver'", exception.Message);
        Assert.Contains("'Pump'", exception.Message);
    }

    [Fact]
    public async Task Icons_follow_the_registered_base_types_and_the_time_series_rules()
    {
        await using var host = await Em2sTestHost.StartAsync();
        var icons = host.Get<IEntitiesIconCssClassContainer>();

        // Icons are looked up by type and by instance. A ScalarTimeSeries whose Source is a
        // UserInputTimeSeriesSource gets a different icon from the type's own, and Dimension has
        // none, so null comes back.
        Assert.Equal("far fa-chart-line", icons.GetIconCssClass(typeof(ScalarTimeSeries)));
        Assert.Equal("far fa-user-edit", icons.GetIconCssClass(new ScalarTimeSeries { Source = new UserInputTimeSeriesSource() }));
        Assert.Null(icons.GetIconCssClass(typeof(Dimension)));
    }

    [Fact]
    public async Task Core_roles_and_profiles_carry_their_permissions_and_display_names()
    {
        await using var host = await Em2sTestHost.StartAsync();
        var authorization = (AuthorizationConfiguration)host.Get<IAuthorizationConfiguration>();

        // The Configurator role must have exactly these two permissions, in this order.
        Assert.Equal(
            [PlatformApplicationPermissions.AccessConfiguratorInEdition, PlatformApplicationPermissions.ManagerPublicViews],
            authorization.Roles[PlatformRoles.Configurator].Permissions);
        Assert.Equal("Configuration viewer", authorization.Roles[PlatformRoles.ConfigurationViewer].DisplayName.ToString());
        // ManageUser must belong to the LocalAdmin profile and must not belong to Viewer.
        Assert.Contains(PlatformHierarchicalPermissions.ManageUser, authorization.Profiles[PlatformProfiles.LocalAdmin].Permissions);
        Assert.DoesNotContain(PlatformHierarchicalPermissions.ManageUser, authorization.Profiles[PlatformProfiles.Viewer].Permissions);
    }
}
