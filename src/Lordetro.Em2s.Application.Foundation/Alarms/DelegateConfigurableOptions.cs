/*
 * Wraps setup delegates so several can be combined behind IOptions<T>. Every read of Value builds
 * a new T and applies each added delegate to it, in the order the delegates were added.
 */
using FendaVia.Em2s.Alarms;
using Microsoft.Extensions.Options;

namespace Lordetro.Em2s.Application.Foundation.Alarms;

public static class DelegateConfigurableOptions
{
    public static DelegateConfigurableOptions<T> From<T>(Action<T> action) => new(action);
}

public class DelegateConfigurableOptions<T>(Action<T> action)
{
    public void Configure(T options) => action(options);
}

public class DelegateConfigurableOptionsAggregator<T> : IOptions<T> where T : class, new()
{
    private readonly List<DelegateConfigurableOptions<T>> options = [];

    /// <summary>
    /// Nothing is cached: each read returns a separate object, and a delegate added later applies
    /// from the next read on.
    /// </summary>
    public T Value
    {
        get
        {
            var value = new T();
            options.ForEach(o => o.Configure(value));
            return value;
        }
    }

    public void Add(DelegateConfigurableOptions<T> configurableOptions) => options.Add(configurableOptions);
}

public class AggregatorAlarmListener(DelegateConfigurableOptionsAggregator<RuntimeAlarmManagerOptions> aggregator) : IAlarmListener;
