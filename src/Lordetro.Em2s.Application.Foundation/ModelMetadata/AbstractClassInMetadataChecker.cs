/*
 * Startup task that, when executed, resolves the form metadata service and the model metadata from
 * the service provider and passes the model metadata to CheckRequiredObject. The work runs
 * synchronously, and the task reports that exceptions should be rethrown.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Configuration.Services;

namespace Lordetro.Em2s.Application.Foundation.ModelMetadata;

internal class AbstractClassInMetadataChecker(IServiceProvider serviceProvider) : IStartupTask
{
    private readonly IServiceProvider                serviceProvider = serviceProvider;
    public           string                          Name            { get; } = "Check that all required object have a derived class";
    public           bool                            RethrowException { get; } = true;


    public Task ExecuteAsync(CancellationToken cancellationToken = default)
    {
        // GetRequiredService throws if a service is not registered, so a missing registration
        // fails this task instead of yielding null.
        var formMetadataService = serviceProvider.GetRequiredService<IFormMetadataService>();
        var modelMetadata       = serviceProvider.GetRequiredService<IModelMetadata>();
        formMetadataService.CheckRequiredObject(modelMetadata);
        // Nothing is awaited, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
