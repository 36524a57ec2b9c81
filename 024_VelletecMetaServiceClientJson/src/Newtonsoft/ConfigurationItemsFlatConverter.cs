/*
 * Newtonsoft.Json version of the flat converter: one JSON property per item, named by its key.
 * WriteJson chooses the value writer from each item's Type and leaves List and Node items out.
 * ReadJson loads the whole object as a JObject and turns each property into an item through a
 * GetValueAndType extension on its JToken.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Json.Newtonsoft;

using global::Newtonsoft.Json;
using global::Newtonsoft.Json.Linq;

public class ConfigurationItemsFlatConverter : JsonConverter<IEnumerable<IConfigurationItem>?> {
	public override void WriteJson(JsonWriter writer,
		IEnumerable<IConfigurationItem>? value,
		JsonSerializer serializer) {
		writer.WriteStartObject();
		// A null collection writes an empty object {}.
		var items = value ?? [];
		foreach (var item in items) {
			switch (item.Type) {
				case ConfigurationValueType.Bool:
					// Keys go straight to WritePropertyName, so no naming from the serializer's
					// contract resolver is applied to them.
					writer.WritePropertyName(item.Key);
					writer.WriteValue(item.GetBool());
					break;
				case ConfigurationValueType.DateTime:
					writer.WritePropertyName(item.Key);
					writer.WriteValue(item.GetDateTime());
					break;
				case ConfigurationValueType.Html:
					writer.WritePropertyName(item.Key);
					writer.WriteValue(item.GetHtml());
					break;
				case ConfigurationValueType.Int:
					writer.WritePropertyName(item.Key);
					writer.WriteValue(item.GetInt());
					break;
				case ConfigurationValueType.Password:
					writer.WritePropertyName(item.Key);
					writer.WriteValue(item.GetPassword());
					break;
				case ConfigurationValueType.String:
					writer.WritePropertyName(item.Key);
					writer.WriteValue(item.GetString());
					break;
				case ConfigurationValueType.Undefined:
					writer.WritePropertyName(item.Key);
					writer.WriteValue(item.GetString());
					break;

				// List and Node items have no scalar value and are left out of the flat form.
				case ConfigurationValueType.List:
				case ConfigurationValueType.Node:
					break;
				// Any type not listed above is written with its string value.
				default:
					writer.WritePropertyName(item.Key);
					writer.WriteValue(item.GetString());
					break;
			}
		}

		writer.WriteEndObject();
	}

	public override IEnumerable<IConfigurationItem>? ReadJson(JsonReader reader,
		Type objectType,
		IEnumerable<IConfigurationItem>? existingValue,
		bool hasExistingValue,
		JsonSerializer serializer) {
		// existingValue is ignored, and every call returns a new list.
		var items = new List<IConfigurationItem>();
		// A JSON null gives an empty collection, as the other converters do.
		if (reader.TokenType == JsonToken.Null) {
			return items;
		}

		// JObject.Load takes in the whole object, so the reader ends up past it.
		foreach (var (key, value) in JObject.Load(reader)) {
			var (convertedValue, type) = value.GetValueAndType();
			// Items follow the order of the properties in the JSON object.
			items.Add(new ConfigurationItem(key, convertedValue, type));
		}

		return items;
	}
}
