// Stand-in for the EM2S configurator module (Lordetro.Em2s.Application.Configurator): collects the object types and configurator builders that modules register.
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Configurator;

[ApplicationModule("Configuration")]
public class ConfigurationModule : ModuleBase { }

public static class ConfiguratorFeatureExtensions
{
    public static RuntimeInitializationFeatures Configurator(this RuntimeInitializationFeatures features, Action<ConfiguratorOptions> configure)
    {
        configure(new ConfiguratorOptions(features.Context));
        return features;
    }
}

public class ConfiguratorOptions(RuntimeInitializationContext context)
{
    public ConfiguratorOptions RegisterObject<T>()
    {
        if (!context.ObjectsType.Contains(typeof(T)))
        {
            context.ObjectsType.Add(typeof(T));
        }
        return this;
    }

    public ConfiguratorOptions RegisterConfiguratorTreeBuilder<T>() => RegisterBuilder(typeof(T));

    public ConfiguratorOptions RegisterConfiguratorFormMetadataBuilder<T>() => RegisterBuilder(typeof(T));

    public ConfiguratorOptions RegisterConfigurationVersionValidator<T>() => this;

    // A builder is registered under the configurator contracts it implements.
    ConfiguratorOptions RegisterBuilder(Type builderType)
    {
        foreach (var contract in builderType.GetInterfaces())
        {
            context.Services.AddTransient(contract, builderType);
        }
        return this;
    }
}
