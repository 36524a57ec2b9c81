/*
 * Turns a JSON token into its invariant-culture text plus a ConfigurationValueType tag, using
 * String for kinds that have no tag of their own.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Json.Newtonsoft;

internal static class JTokenExtensions
{
    /// <summary>
    /// Returns the text and the tag together. Null tokens are tagged String, while objects, arrays
    /// and other kinds not listed in the switch reach the default arm and throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static (string value, ConfigurationValueType type) GetValueAndType(this JToken token)
    {
        // Invariant culture keeps numbers and dates the same whatever the thread culture; dates
        // are written as round-trip "o" text.
        var rawValue = token is JValue value
            ? value.ToString(token.Type == JTokenType.Date ? "o" : null, CultureInfo.InvariantCulture)
            : token.ToString();

        // An Integer outside int range, such as 3000000000, fails int.TryParse and is tagged
        // String instead of Int.
        return (
        value: rawValue, 
        token.Type switch
        {
            JTokenType.Boolean => ConfigurationValueType.Bool,
            JTokenType.Date => ConfigurationValueType.DateTime,
            JTokenType.Integer => int.TryParse(rawValue, out var _) ? ConfigurationValueType.Int : ConfigurationValueType.String,
            
            JTokenType.Float or
                JTokenType.String or
                JTokenType.Null or
                JTokenType.Bytes or
                JTokenType.Guid or
                JTokenType.Uri or
                JTokenType.TimeSpan => ConfigurationValueType.String,
                _ => throw new ArgumentOutOfRangeException(nameof(token.Type), token.Type, string.Empty)
        });
    }
}
