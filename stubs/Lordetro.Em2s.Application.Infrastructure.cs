// Stand-in for the EM2S infrastructure feature (Lordetro.Em2s.Application.Infrastructure): database migrations (not run: no database layer here) and OpenAPI documents.
using Lordetro.Em2s.Application.OpenApi;

namespace Lordetro.Em2s.Application.Infrastructure;

public static class InfrastructureFeatureExtensions
{
    public static RuntimeInitializationFeatures Infrastructure(this RuntimeInitializationFeatures features, Action<InfrastructureOptions> configure)
    {
        configure(new InfrastructureOptions(features.Context));
        return features;
    }
}

public class InfrastructureOptions(RuntimeInitializationContext context)
{
    public InfrastructureOptions ConfigureDatabase(Action<DatabaseOptions> configure) => this;

    public InfrastructureOptions ConfigureOpenApi(Action<OpenApiOptions> configure)
    {
        configure(new OpenApiOptions(context.Services));
        return this;
    }
}

public class DatabaseOptions
{
    public DatabaseOptions RegisterDatabaseMigration(Action<DatabaseMigrationOptions> configure) => this;
}

public class DatabaseMigrationOptions
{
    public DatabaseMigrationOptions AddSingleMigrationScript<TAssemblyMarker, TInfrastructure>(string name, string script) => this;
}
