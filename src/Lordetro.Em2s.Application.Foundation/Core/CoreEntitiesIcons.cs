/*
 * Holds constant icon class strings for time series, system time zone and data connector entities.
 */
namespace Lordetro.Em2s.Application.Foundation.Core;

public static class CoreEntitiesIcons
{
    public const string TimeSeriesIcon = "far fa-chart-line";

    public const string SystemTimeZoneIcon = "far fa-globe";
    
    public const string DataConnectorIcon = "far fa-link";
}
