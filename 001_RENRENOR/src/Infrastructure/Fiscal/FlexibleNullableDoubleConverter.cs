/*
 * Reads a nullable double from a JSON number or a numeric string. An unparseable string gives
 * null, and any other token is skipped and also gives null. Writing emits a number, or null when
 * there is no value.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RENRENOR.Infrastructure.Fiscal
{
    public sealed class FlexibleNullableDoubleConverter : JsonConverter<double?>
    {
        public override double? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return reader.TokenType switch
            {
                JsonTokenType.Null => null,
                JsonTokenType.Number => reader.GetDouble(),
                JsonTokenType.String => ParseString(reader.GetString()),
                _ => ReadDefault(ref reader)
            };
        }

        private static double? ParseString(string? value)
        {
            // NumberStyles.Any with the invariant culture treats the comma as a thousands
            // separator. So "1,234.50" gives 1234.5, but a comma-decimal string like "12,5" gives
            // 125.
            return double.TryParse(
                value,
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out double parsed)
                ? parsed
                : null;
        }

        private static double? ReadDefault(ref Utf8JsonReader reader)
        {
            // Skipping keeps the reader in the right place when an object or array shows up where
            // a number was expected.
            reader.Skip();
            return null;
        }

        public override void Write(Utf8JsonWriter writer, double? value, JsonSerializerOptions options)
        {
            if (value is { } number)
                writer.WriteNumberValue(number);
            else
                writer.WriteNullValue();
        }
    }
}
