/*
 * Tests of how command-line switches choose and check the runtime mode when the test host starts.
 * In the first three InlineData rows, each row adds one more switch than the row before, so each
 * message names the next stateless rule the arguments still break. Other tests check which
 * services a valid mode exposes and that standard quantities are found by type name in the
 * configuration repository. A last test checks that a WKT polygon passes through the geometry
 * reader and writer unchanged.
 */
using System.Configuration;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Geography;
using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Foundation.Tests;

public class RuntimeModesTests
{
    /// <summary>
    /// These switches use the --Section:Key=value form and are read as configuration overrides when
    /// the host starts.
    /// </summary>
    const string Stateless = "--FeatureManagement:Stateless=true";
    const string Postgres = "--DatabaseType=Postgres";
    const string MultiUsers = "--Em2s:ConfigurationOptions:MultiUsersConfiguration=true";

    /// <summary>
    /// Only the member names matter here: they are compared with StandardQuantity.Type, and no
    /// entry is added for Flow.
    /// </summary>
    enum QuantityType { Temperature, Pressure, Flow }

    [Theory]
    [InlineData("In stateless mode you have to set DatabaseType to 'Postgres'", Stateless)]
    [InlineData("In stateless mode you have to set MultiUsersConfiguration option to true", Stateless, Postgres)]
    [InlineData("In stateless mode you cannot use cache.", Stateless, Postgres, MultiUsers, "--Em2s:ConfigurationOptions:CacheOptions:EnableCache=true")]
    [InlineData("You cannot set DatabaseType to 'Postgres' when stateless mode is disabled", Postgres)]
    public async Task A_broken_mode_rule_stops_the_start_with_its_message(string message, params string[] args)
    {
        // The start itself throws, so no host is returned and there is nothing to dispose.
        var exception = await Assert.ThrowsAsync<ConfigurationErrorsException>(() => Em2sTestHost.StartAsync(args));

        Assert.Equal(message, exception.Message);
    }

    [Fact]
    public async Task A_valid_stateless_setting_starts_with_the_stateless_services()
    {
        await using var host = await Em2sTestHost.StartAsync(Stateless, Postgres, MultiUsers);

        Assert.IsType<StatelessRuntime>(host.Get<IEm2sRuntime>());
        Assert.Equal("Healthy", await host.Client.GetStringAsync("health"));
    }

    [Fact]
    public async Task The_entity_store_is_refused_in_minimal_mode_only()
    {
        // In minimal mode, resolving the store throws. The default start below returns it, which
        // ties the refusal to the mode.
        await using (var host = await Em2sTestHost.StartAsync("--mode", "Minimal"))
        {
            Assert.Throws<NotSupportedInMinimalModeException>(() => host.Get<IEntityStore>());
        }

        await using (var host = await Em2sTestHost.StartAsync())
        {
            Assert.NotNull(host.Get<IEntityStore>());
        }
    }

    [Fact]
    public async Task Standard_quantities_are_found_by_type_name_in_any_case_and_a_missing_one_is_logged()
    {
        var log = Path.Combine(Path.GetTempPath(), $"em2s-{Guid.NewGuid()}.log");
        // A second Serilog sink writes to a fresh temp file, so the missing-quantity message can
        // be read back at the end.
        await using var host = await Em2sTestHost.StartAsync("--Serilog:Using:1=Serilog.Sinks.File", "--Serilog:WriteTo:1:Name=File", $"--Serilog:WriteTo:1:Args:path={log}");
        var repository = (ConfigurationRepositoriesFactory)host.Get<IConfigurationRepositoriesFactory>();
        // The Type values differ in case from the enum names, for example temperature against
        // Temperature. The bare Unit is a non-quantity object mixed into the same list.
        repository.Objects.AddRange([new StandardQuantity { Type = "temperature", Name = "°C" }, new StandardQuantity { Type = "Pressure", Name = "bar" }, new Unit()]);
        var quantities = host.Get<IStandardQuantityService>();

        Assert.Equal("°C", quantities.GetStandardQuantity(QuantityType.Temperature).Name);
        Assert.Equal("bar", quantities.GetStandardQuantity(QuantityType.Pressure).Name);
        // No entry has Type Flow, so the lookup yields null and writes the message checked on the
        // next line.
        Assert.Null(quantities.GetStandardQuantity(QuantityType.Flow));
        Assert.Contains("Quantity Flow without unit was not found in the standards.", File.ReadAllText(log));
    }

    [Fact]
    public async Task A_wkt_polygon_is_read_and_written_back()
    {
        await using var host = await Em2sTestHost.StartAsync();
        const string polygon = "POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))";

        // The square's corners lie at 0 and 10 on both axes, so its area is 10 × 10 = 100.
        var geometry = host.Get<ITextGeometryServices>().CreateReader().Read(polygon);

        Assert.Equal(100, geometry.Area);
        // The text is written back through the static provider instance, not the resolved service,
        // and must equal the input exactly.
        Assert.Equal(polygon, TextGeometryServiceProvider.Instance.CreateWriter().Write(geometry));
    }
}
