/*
 * Converts between a flat JSON object and a list of configuration items, one property per item.
 * Read walks the properties of a single object and builds each item from the property name and
 * from the value and type that GetValueAndType reports for the next token. Write goes the other
 * way. It chooses the JSON token kind from each item's Type and passes every key through the
 * naming policy.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Json;

public class ConfigurationItemsFlatConverter : JsonConverter<IEnumerable<IConfigurationItem>> {
	public override bool CanConvert(Type typeToConvert) {
		return typeof(IEnumerable<IConfigurationItem>).IsAssignableFrom(typeToConvert);
	}

	public override IEnumerable<IConfigurationItem> Read(ref Utf8JsonReader reader,
		Type typeToConvert,
		JsonSerializerOptions options) {
		// A JSON null gives an empty list, not null.
		if (reader.TokenType == JsonTokenType.Null) {
			return [];
		}

		var configurationItems = new List<IConfigurationItem>();
		// The loop stops at the first EndObject. A property whose value is an object or array
		// reaches the default branch of GetValueAndType, which throws.
		while (reader.Read()) {
			if (reader.TokenType == JsonTokenType.EndObject) {
				break;
			}

			if (reader.TokenType == JsonTokenType.PropertyName) {
				// The name is kept exactly as it appears, with no naming policy applied. A key
				// written as "apiUrl" under a camel-case policy therefore comes back as "apiUrl".
				var key = reader.GetString();
				if (reader.Read()) {
					var (value, type) = reader.GetValueAndType();
					configurationItems.Add(new ConfigurationItem(key, value, type));
				}
			}
		}

		return configurationItems;
	}

	public override void Write(Utf8JsonWriter writer,
		IEnumerable<IConfigurationItem>? value,
		JsonSerializerOptions options) {
		// When the options set no naming policy, keys are written unchanged. With
		// JsonNamingPolicy.CamelCase, the key "ApiUrl" becomes "apiUrl".
		var policy = options.PropertyNamingPolicy ?? JsonDefaultNamingPolicy.Instance;
		writer.WriteStartObject();
		// A null collection writes an empty object {}.
		var configurationItems = value ?? [];
		foreach (var item in configurationItems) {
			switch (item.Type) {
				case ConfigurationValueType.Bool:
					writer.WriteBoolean(policy.ConvertName(item.Key), item.GetBool());
					break;
				case ConfigurationValueType.DateTime:
					writer.WriteString(policy.ConvertName(item.Key), item.GetDateTime());
					break;
				case ConfigurationValueType.Html:
					writer.WriteString(policy.ConvertName(item.Key), item.GetHtml());
					break;
				case ConfigurationValueType.Int:
					writer.WriteNumber(policy.ConvertName(item.Key), item.GetInt());
					break;
				// List and Node items carry no value of their own, so the flat form leaves
				// them out entirely.
				case ConfigurationValueType.List:
				case ConfigurationValueType.Node:
					break;
				case ConfigurationValueType.Password:
					writer.WriteString(policy.ConvertName(item.Key), item.GetPassword());
					break;
				case ConfigurationValueType.String:
					writer.WriteString(policy.ConvertName(item.Key), item.GetString());
					break;
				// Undefined items and any unlisted type fall back to the string form.
				case ConfigurationValueType.Undefined:
					writer.WriteString(policy.ConvertName(item.Key), item.GetString());
					break;
				default:
					writer.WriteString(policy.ConvertName(item.Key), item.GetString());
					break;
			}
		}

		writer.WriteEndObject();
	}
}
