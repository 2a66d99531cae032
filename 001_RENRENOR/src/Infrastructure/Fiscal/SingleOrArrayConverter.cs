/*
 * JSON null gives an empty list, and an array gives one deserialized item per element with null
 * items dropped. A single object gives a one-item list, and any other token is skipped, leaving
 * the list empty. Writing always emits an array.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RENRENOR.Infrastructure.Fiscal
{
    /// <summary>
    /// Handles ANAF fields that may be serialized either as a single object or as an array.
    /// </summary>
    public sealed class SingleOrArrayConverter<T> : JsonConverter<List<T>>
    {
        public override List<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var list = new List<T>();
            if (reader.TokenType == JsonTokenType.Null)
                return list;

            if (reader.TokenType == JsonTokenType.StartArray)
            {
                // Each element is deserialized with the caller's options, which leaves the reader
                // on that element's last token. The next Read then moves to the following element,
                // and the loop stops on EndArray, where the converter must end.
                while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                {
                    var item = JsonSerializer.Deserialize<T>(ref reader, options);
                    if (item != null) list.Add(item);
                }
                return list;
            }

            if (reader.TokenType == JsonTokenType.StartObject)
            {
                var single = JsonSerializer.Deserialize<T>(ref reader, options);
                if (single != null) list.Add(single);
                return list;
            }

            // A scalar in place of a list, such as a string or number, is skipped and ignored.
            reader.Skip();
            return list;
        }

        public override void Write(Utf8JsonWriter writer, List<T> value, JsonSerializerOptions options)
            => JsonSerializer.Serialize(writer, value, options);
    }
}
