/*
 * Holds string entries with case-insensitive keys and round-trips them through JSON. A shared
 * option set with a private converter lets the JSON constructor accept number, boolean and null
 * values and turn them into strings. ToJson and ToString then write values back as JSON strings.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cosmos.Authorization;

public class AuthorizationContext : Dictionary<string, string>
{
    private static readonly JsonSerializerOptions Options;

    static AuthorizationContext()
    {
        Options = new JsonSerializerOptions();
        Options.Converters.Add(new StringJsonConverter());
    }

    public AuthorizationContext() : base(StringComparer.OrdinalIgnoreCase)
    {
    }

    /// <summary>
    /// Blank or whitespace input, or the JSON literal null, gives an empty context.
    /// </summary>
    public AuthorizationContext(string jsonString) : base(StringComparer.OrdinalIgnoreCase)
    {
        if (string.IsNullOrWhiteSpace(jsonString))
        {
            return;
        }

        Dictionary<string, string>? values = JsonSerializer.Deserialize<Dictionary<string, string>>(jsonString, Options);
        if (values == null)
        {
            return;
        }

        // Copying through the indexer applies the case-insensitive comparer, so keys differing
        // only in case collapse into one entry.
        foreach ((string key, string value) in values)
        {
            this[key] = value;
        }
    }

    /// <summary>
    /// Builds a new instance on each read, so callers may change it without affecting others.
    /// </summary>
    public static AuthorizationContext Empty
    {
        get { return new AuthorizationContext(); }
    }

    public string ToJson()
    {
        return JsonSerializer.Serialize(this, Options);
    }

    public override string ToString()
    {
        return ToJson();
    }


    private sealed class StringJsonConverter : JsonConverter<string>
    {
        /// <summary>
        /// Sends JSON null tokens to Read and null strings to Write instead of default null
        /// handling.
        /// </summary>
        public override bool HandleNull => true;

        public override string? Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Number:
                    {
                        // Whole numbers keep their digits (42 becomes "42"). Both use invariant
                        // culture (-42 becomes "-42", 1.5 becomes "1.5").
                        return reader.TryGetInt64(out long val) ? val.ToString(CultureInfo.InvariantCulture) : reader.GetDouble().ToString(CultureInfo.InvariantCulture);
                    }
                case JsonTokenType.True:
                case JsonTokenType.False:
                    // bool.ToString gives "True" or "False", capitalised.
                    return reader.GetBoolean().ToString(); ;
                case JsonTokenType.Null:
                    {
                        return null;
                    }
                // Arrays or objects reach here and make GetString throw InvalidOperationException.
                default:
                    return reader.GetString();
            }
        }

        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value);
        }
    }
}
