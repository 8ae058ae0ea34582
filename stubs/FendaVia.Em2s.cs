// Stand-in for the EM2S runtime engine's FendaVia.Em2s namespace (not available as a package).
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using FendaVia.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.FeatureManagement;

namespace FendaVia.Em2s;

public interface IEntityBase { }
public interface IApplication { }
public interface IServiceProvider { }

public abstract class EntityBase : IEntityBase
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Mnemonic { get; set; }
    public string Description { get; set; }
}

public class AssetConnector : EntityBase { }
public class DataConnector : EntityBase { }
public class Quantity : EntityBase { }
public class SystemTimeZone : EntityBase { }
public class ValueName : EntityBase { }
public class StandardQuantity : EntityBase { public string Type { get; set; } }
public class Dimension : EntityBase { public Dimension Parent { get; set; } }
public abstract class TaskBase : EntityBase { public EntityBase Parent { get; set; } }

public class Unit : EntityBase
{
    public Dimension Parent { get; set; }
    public Unit DefaultUnit { get; set; }
    public double Scale { get; set; }
    public double Offset { get; set; }
    public string Symbol { get; set; }
}

public class Location
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

public class Location3D : Location { public double Altitude { get; set; } }

public class AbsoluteDataConnectorFirstAcquisitionStrategy { }
public class RelativeDataConnectorFirstAcquisitionStrategy { }
public class AttachedEntityMapping { }
public class AttachedScalarTimeSeriesMapping { }
public class RecurringPeriod { }
public class RecurringPeriodConfiguration { }
public class SecondRecurringPeriodConfiguration : RecurringPeriodConfiguration { public int Value { get; set; } }
public class MinuteRecurringPeriodConfiguration : RecurringPeriodConfiguration { public int Value { get; set; } public TimeSpan Offset { get; set; } }
public class HourRecurringPeriodConfiguration : RecurringPeriodConfiguration { public int Value { get; set; } public TimeSpan Offset { get; set; } }
public class DailyRecurringPeriodConfiguration : RecurringPeriodConfiguration { public TimeSpan Offset { get; set; } }
public class WeeklyRecurringPeriodConfiguration : RecurringPeriodConfiguration { public int Value { get; set; } public DayOfWeek OffsetDayOfWeek { get; set; } public TimeSpan OffsetTime { get; set; } }
public class MonthlyRecurringPeriodConfiguration : RecurringPeriodConfiguration { public int Value { get; set; } public int OffsetDay { get; set; } public TimeSpan OffsetTime { get; set; } }
public class YearlyRecurringPeriodConfiguration : RecurringPeriodConfiguration { public int OffsetMonth { get; set; } public int OffsetDay { get; set; } public TimeSpan OffsetTime { get; set; } }

public interface IStandardQuantityService
{
    StandardQuantity GetStandardQuantity(Enum type);
}

public class ApplicationStateStore
{
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> regions = new();

    public bool TryGetValue<T>(string region, string key, out T value)
    {
        value = default;
        return regions.TryGetValue(region, out var values) && ((IDictionary<string, T>)values).TryGetValue(key, out value);
    }

    public void Initialize<T>(string region, IDictionary<string, T> values) => regions[region] = values;
}

public static class ApplicationVersionInfo
{
    private static readonly Assembly VersionAssembly = Assembly.GetEntryAssembly() ?? typeof(ApplicationVersionInfo).Assembly;

    public static string ProductVersion { get; } = VersionAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

    // The SDK appends the source revision as "+<commit id>" to the informational version.
    public static string ProductVersionWithoutCommitId { get; } = ProductVersion?.Split('+')[0];

    public static string FileVersion { get; } = VersionAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
}

public static class AsyncHelper
{
    public static T RunSynchronously<T>(Func<Task<T>> func) => Task.Run(func).GetAwaiter().GetResult();

    public static void RunSynchronously(Func<Task> func) => Task.Run(func).GetAwaiter().GetResult();
}

public static class EntityCloner
{
    private static readonly ConcurrentDictionary<Type, Delegate> Cloners = new();

    public static void RegisterCloner<T>(Func<T, T> cloner) => Cloners[typeof(T)] = cloner;
}

public static class FeatureManagementConstants
{
    public const string FeaturesSectionKey = "FeatureManagement";
}

public static class FeatureConfigurationExtensions
{
    public static bool IsFeatureEnabled(this IConfiguration configuration, string featureName) =>
        configuration.GetValue<bool>($"{FeatureManagementConstants.FeaturesSectionKey}:{featureName}");

    public static void IfFeatureIsEnabled(this IConfiguration configuration, string featureName, Action actionIfFeatureIsSet, Action actionIfFeatureIsNotSet = null)
    {
        if (configuration.IsFeatureEnabled(featureName))
            actionIfFeatureIsSet();
        else
            actionIfFeatureIsNotSet?.Invoke();
    }

    public static void IfFeatureIsEnabled(this IFeatureManager featureManager, Enum feature, Action action)
    {
        if (AsyncHelper.RunSynchronously(() => featureManager.IsEnabledAsync(feature.ToString())))
            action();
    }

    public static bool IsStateless(this IConfiguration configuration) => configuration.IsFeatureEnabled("Stateless");
}

public class LocalizableString
{
    private readonly Func<string> getValue;

    private LocalizableString(Func<string> getValue) => this.getValue = getValue;

    // The expression is kept compiled and read on each ToString(), so the text follows the current UI culture.
    public static LocalizableString FromResource(Expression<Func<string>> resource)
    {
        return new LocalizableString(resource.Compile());
    }

    public override string ToString() => getValue();
}

public static class ObjectExtensions
{
    public static IEnumerable<T> AsEnumerable<T>(this T item)
    {
        yield return item;
    }
}

public static class StringHelper
{
    public static string FormatCurrentCulture(string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format, args);
}

public static class TraceSourceExtensions
{
    private static readonly List<Action<TraceSource>> CreationHandlers = new();

    public static void RegisterTraceSourceCreationHandler(Action<TraceSource> handler)
    {
        lock (CreationHandlers)
            CreationHandlers.Add(handler);
    }

    public static TraceSource Create<T>()
    {
        var traceSource = new TraceSource(typeof(T).FullName);
        TraceSourceRegistry.Register(traceSource);

        Action<TraceSource>[] handlers;
        lock (CreationHandlers)
            handlers = CreationHandlers.ToArray();
        foreach (var handler in handlers)
            handler(traceSource);

        return traceSource;
    }
}

public static class ValidationHelper
{
    public static T IsNotNull<T>(this T value, string paramName) =>
        value is null ? throw new ArgumentNullException(paramName) : value;

    public static string IsNotNullOrWhiteSpace(string value, string paramName) =>
        string.IsNullOrWhiteSpace(value) ? throw new ArgumentException("Value cannot be null or white space.", paramName) : value;
}
