// Stand-in for the EM2S JSON building blocks (Lordetro.Em2s.Application.BuildingBlocks.Json): the converters the controllers' JSON options add.
using System.Text.Json;
using System.Text.Json.Serialization;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.BuildingBlocks.Json;

public class DictionaryTKeyEnumTValueConverter : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) => false;
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) => null;
}

public class FormattedDataSampleConverter<T> : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) => false;
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) => null;
}

public class JsonDataSourceConverter(System.IServiceProvider serviceProvider) : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) => false;
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) => null;
}

public class JsonTimeSpanConverter : JsonConverter<TimeSpan>
{
    public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => TimeSpan.Parse(reader.GetString()!);
    public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString("c"));
}

public class LocalizableStringConverter : JsonConverter<LocalizableString>
{
    public override LocalizableString Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => throw new NotSupportedException();
    public override void Write(Utf8JsonWriter writer, LocalizableString value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());
}
