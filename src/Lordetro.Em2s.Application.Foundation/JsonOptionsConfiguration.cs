/*
 * Adds the application's custom JSON converters to the MVC JSON serializer options whenever the
 * options system builds them. The service provider received through injection is passed only to
 * the data source converter, so that converter can resolve services while reading or writing JSON.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Lordetro.Em2s.Application.BuildingBlocks.Json;

namespace Lordetro.Em2s.Application.Foundation;

[ExcludeFromCodeCoverage]
internal class JsonOptionsConfiguration : IConfigureOptions<JsonOptions>
{
    private readonly IServiceProvider serviceProvider;

    public JsonOptionsConfiguration(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <summary>
    /// System.Text.Json uses the first converter in the list whose CanConvert accepts a type, so
    /// this order decides which converter wins when two of them claim the same type.
    /// </summary>
    public void Configure(JsonOptions options)
    {
        options.JsonSerializerOptions.Converters.Add(new DictionaryTKeyEnumTValueConverter());
        options.JsonSerializerOptions.Converters.Add(new LocalizableStringConverter());
        options.JsonSerializerOptions.Converters.Add(new JsonDataSourceConverter(serviceProvider));
        options.JsonSerializerOptions.Converters.Add(new JsonTimeSpanConverter());
        options.JsonSerializerOptions.Converters.Add(new FormattedDataSampleConverter<double>());
        options.JsonSerializerOptions.Converters.Add(new NetTopologySuite.IO.Converters.GeoJsonConverterFactory());
    }
}
