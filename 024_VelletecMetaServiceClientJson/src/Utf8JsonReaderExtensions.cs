/*
 * Reads the current scalar token as text plus the configuration value type stored with it. Strings
 * that parse as dates become DateTime, and other strings stay String. Numbers become Int only if
 * they fit in Int32; larger or fractional numbers keep their invariant text as a String. Booleans
 * become Bool, and null becomes an empty String.
 */
using System.Text.Json;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Json;

internal static class Utf8JsonReaderExtensions {
	/// <summary>
	/// The reader struct is passed by value, so the caller's reader position is unaffected. Only
	/// the current token is read.
	/// </summary>
	public static (string? Value, ConfigurationValueType Type) GetValueAndType(this Utf8JsonReader reader) {
		string? value;
		ConfigurationValueType type;
		switch (reader.TokenType) {
			case JsonTokenType.String:
				value = reader.GetString();
				// Only ISO 8601 text counts as a date, as on the Newtonsoft side, so other date-like
				// text such as "1.2.3" or "12:30" stays a String whatever the culture.
				type = reader.TryGetDateTime(out _) ? ConfigurationValueType.DateTime : ConfigurationValueType.String;
				break;
			case JsonTokenType.Number:
				if (reader.TryGetInt32(out var intValue)) {
					value = Convert.ToString(intValue, System.Globalization.CultureInfo.InvariantCulture);
					type = ConfigurationValueType.Int;
				} else if (reader.TryGetInt64(out var longValue)) {
					value = Convert.ToString(longValue, System.Globalization.CultureInfo.InvariantCulture);
					type = ConfigurationValueType.String;
				} else if (reader.TryGetUInt64(out var unsignedLongValue)) {
					value = Convert.ToString(unsignedLongValue, System.Globalization.CultureInfo.InvariantCulture);
					type = ConfigurationValueType.String;
				} else {
					// A fractional number such as 1.5 is kept as "1.5" with type String.
					value = Convert.ToString(reader.GetDouble(), System.Globalization.CultureInfo.InvariantCulture);
					type = ConfigurationValueType.String;
				}

				break;
			case JsonTokenType.False:
			case JsonTokenType.True:
				// Convert.ToString gives "True" or "False".
				value = Convert.ToString(reader.GetBoolean());
				type = ConfigurationValueType.Bool;
				break;
			case JsonTokenType.Null:
				value = string.Empty;
				type = ConfigurationValueType.String;
				break;
			default:
				// StartObject, StartArray and any other non-scalar token end up here and throw.
				throw new ArgumentOutOfRangeException(nameof(reader.TokenType), reader.TokenType, string.Empty);
		}

		return (value, type);
	}
}
