using System.Text.Json;
using System.Text.Json.Serialization;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Json;

/// <summary>
/// Writes composite keys as nested objects and reads nested objects back into items with composite
/// keys and levels.
/// </summary>
public class ConfigurationItemsHierarchicalConverter : JsonConverter<IEnumerable<IConfigurationItem>> {
	public override bool CanConvert(Type typeToConvert) {
		return typeof(IEnumerable<IConfigurationItem>).IsAssignableFrom(typeToConvert);
	}

	public override IEnumerable<IConfigurationItem> Read(ref Utf8JsonReader reader,
		Type typeToConvert,
		JsonSerializerOptions options) {
		if (reader.TokenType == JsonTokenType.Null) {
			return [];
		}

		var configurationItems = new List<IConfigurationItem>();
		// Holds the path of property names from the root down to the current property.
		var key = new Stack<string>();
		while (reader.Read()) {
			if (reader.TokenType == JsonTokenType.EndObject) {
				// Closing an object drops the name of the object that just ended; the root object's
				// close finds the stack empty and ends the read there, on its own EndObject.
				if (!key.TryPop(out _)) {
					break;
				}

				continue;
			}

			if (reader.TokenType == JsonTokenType.PropertyName) {
				key.Push(reader.GetString()!);
				if (!reader.Read()) {
					continue;
				}

				if (reader.TokenType == JsonTokenType.StartObject) {
					// An object property becomes a Node item, and its name stays on the stack
					// until its EndObject.
					configurationItems.Add(new ConfigurationItem(new MetaKey(key.Reverse()),
						ConfigurationValueType.Node));
					continue;
				}

				// If the last item sits at the same depth, this value is a sibling, so the nearest
				// item one level up is made a List. For example, after "a.b" (level 2), reading
				// "a.c" turns "a" into a List.
				if (configurationItems.Count > 0 && configurationItems[^1].Level == key.Count) {
					var index = configurationItems.FindLastIndex(x => x.Level == key.Count - 1);
					if (index != -1 && configurationItems[index].Type != ConfigurationValueType.List) {
						configurationItems[index] = new ConfigurationItem(configurationItems[index].Key,
							ConfigurationValueType.List);
					}
				}

				var (value, type) = reader.GetValueAndType();
				configurationItems.Add(new ConfigurationItem(new MetaKey(key.Reverse()), value, type));
				// A scalar value ends its property here, unlike an object, whose name is popped at
				// EndObject.
				key.Pop();
			}
		}

		return configurationItems;
	}

	public override void Write(Utf8JsonWriter writer,
		IEnumerable<IConfigurationItem>? value,
		JsonSerializerOptions options) {
		value = value?.ToList() ?? [];
		// Adds a Node item for every missing ancestor key of any item, so a key such as "a.b.c"
		// written with no "a" or "a.b" items still nests, at any depth.
		value = value.Union(value
			.Select(x => x.Key.AsMetaKey())
			.SelectMany(x => x.ParentKeys)
			.Distinct(MetaKey.Comparer)
			.Except(value.Select(x => x.Key.AsMetaKey()), MetaKey.Comparer)
			.Select(x => new ConfigurationItem(x, ConfigurationValueType.Node)));

		var policy = options.PropertyNamingPolicy ?? JsonDefaultNamingPolicy.Instance;
		writer.WriteStartObject();
		// Only root items are written here; deeper items are reached through their parent's
		// recursion.
		var roots = value.GetRootItems();
		foreach (var item in roots) {
			WriteJson(value, item, writer, policy);
		}

		writer.WriteEndObject();
	}

	protected virtual void WriteJson(IEnumerable<IConfigurationItem>? items,
		IConfigurationItem item,
		Utf8JsonWriter writer,
		JsonNamingPolicy namingPolicy) {
		// Copies the items into a list so the GetItems lookup at each level does not re-run a lazy
		// query.
		items = items?.ToList() ?? [];
		switch (item.Type) {
			case ConfigurationValueType.Bool:
				writer.WriteBoolean(namingPolicy.ConvertName(item.Name), item.GetBool());
				break;
			case ConfigurationValueType.DateTime:
				writer.WriteString(namingPolicy.ConvertName(item.Name), item.GetDateTime());
				break;
			case ConfigurationValueType.Html:
				writer.WriteString(namingPolicy.ConvertName(item.Name), item.GetHtml());
				break;
			case ConfigurationValueType.Int:
				writer.WriteNumber(namingPolicy.ConvertName(item.Name), item.GetInt());
				break;
			case ConfigurationValueType.List:
			case ConfigurationValueType.Node:
				// List and Node are written the same way: a nested object holding the item's
				// direct children.
				writer.WriteStartObject(namingPolicy.ConvertName(item.Name));
				var children = items.GetItems(item.Key);
				foreach (var child in children) {
					WriteJson(items, child, writer, namingPolicy);
				}

				writer.WriteEndObject();
				break;
			case ConfigurationValueType.Password:
				writer.WriteString(namingPolicy.ConvertName(item.Name), item.GetPassword());
				break;
			case ConfigurationValueType.String:
				writer.WriteString(namingPolicy.ConvertName(item.Name), item.GetString());
				break;
			case ConfigurationValueType.Undefined:
				writer.WriteString(namingPolicy.ConvertName(item.Name), item.GetString());
				break;
			default:
				writer.WriteString(namingPolicy.ConvertName(item.Name), item.GetString());
				break;
		}
	}
}
