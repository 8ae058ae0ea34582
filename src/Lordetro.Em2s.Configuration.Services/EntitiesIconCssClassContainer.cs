/*
 * Picks an icon CSS class for an entity. Scalar time series get a fixed class based on how they
 * are produced, and other entities use the class registered for their type or for a registered
 * base type.
 */
using System.Collections.Concurrent;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Configuration.Services;

internal class EntitiesIconCssClassContainer : IEntitiesIconCssClassContainer
{
    private readonly ConcurrentDictionary<Type, string> iconCssClassPerType = new();

    private const string AcquiredTimeSeries = "far fa-chart-line";
    private const string UserInputTimeSeries = "far fa-user-edit";
    private const string ComputedTimeSeries = "far fa-square-root-variable";

    public void RegisterIconCssClass(Type entityType, string cssClass) =>
        iconCssClassPerType[entityType] = cssClass;

    /// <summary>
    /// A compute method takes priority over a user-input source, and any remaining scalar time
    /// series counts as acquired.
    /// </summary>
    public string GetIconCssClass(IEntityBase entity) =>
        entity switch
        {
            ScalarTimeSeries timeSeries when timeSeries.ComputeMethod is not null => ComputedTimeSeries,
            ScalarTimeSeries timeSeries when timeSeries.Source is UserInputTimeSeriesSource => UserInputTimeSeries,
            ScalarTimeSeries => AcquiredTimeSeries,
            _ => GetIconCssClass(entity.GetType())
        };

    public string? GetIconCssClass(Type entityType)
    {
        if (iconCssClassPerType.TryGetValue(entityType, out var cssClass))
            return cssClass;

        // Without an exact match, the first registered key that is the type or an ancestor wins,
        // in dictionary enumeration order rather than by closeness.
        var baseEntityType = iconCssClassPerType.Keys.FirstOrDefault(item => IsSameOrSubclass(item, entityType));
        if (baseEntityType is null)
        {
            return null;
        }

        return iconCssClassPerType[baseEntityType];
    }

    private static bool IsSameOrSubclass(Type baseType, Type potentialDescendant) =>
        potentialDescendant.IsSubclassOf(baseType) || potentialDescendant == baseType;
}
