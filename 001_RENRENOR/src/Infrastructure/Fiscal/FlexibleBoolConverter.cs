/*
 * Reads a bool from any JSON token type. Literals map directly, a string is true only for "true"
 * in any case or "1", and a number is true when it is nonzero. Every other token is skipped and
 * read as false. Writing always emits a plain JSON boolean.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RENRENOR.Infrastructure.Fiscal
{
    public sealed class FlexibleBoolConverter : JsonConverter<bool>
    {
        public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return reader.TokenType switch
            {
                JsonTokenType.True => true,
                JsonTokenType.False => false,
                JsonTokenType.String => ParseString(reader.GetString()),
                JsonTokenType.Number => reader.GetInt32() != 0,
                _ => FalseAndSkip(ref reader)
            };
        }

        public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options)
            => writer.WriteBooleanValue(value);

        private static bool ParseString(string? value)
        {
            string normalized = (value ?? "").Trim();
            return string.Equals(normalized, "true", StringComparison.OrdinalIgnoreCase)
                || normalized == "1";
        }

        /// <summary>
        /// Skip moves the reader past a whole object or array so the parent read can carry on. A
        /// null literal also lands here and reads as false.
        /// </summary>
        private static bool FalseAndSkip(ref Utf8JsonReader reader)
        {
            reader.Skip();
            return false;
        }
    }
}
