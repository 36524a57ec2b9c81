/*
 * Maps items whose composite keys (such as "a.b") form a tree to nested JSON objects and back,
 * using Newtonsoft.Json. WriteJson first adds Node items for absent ancestors, then writes each
 * root item through the protected WriteJson overload. That overload recurses into the children of
 * List and Node items. ReadJson walks the tokens and keeps the current path in a stack of property
 * names. Object values become Node items whose names stay on the stack until their EndObject.
 * Scalar values become items under the full path, and their names are popped at once. Property
 * names are written from item.Name without conversion.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Json.Newtonsoft;

using global::Newtonsoft.Json;
using global::Newtonsoft.Json.Linq;

public class ConfigurationItemsHierarchicalConverter : JsonConverter<IEnumerable<IConfigurationItem>?> {
	public override void WriteJson(JsonWriter writer,
		IEnumerable<IConfigurationItem>? value,
		JsonSerializer serializer) {
		// A null collection ends up as an empty object {}.
		value = value?.ToList() ?? [];
		// Creates Node items for the missing ancestors of composite keys, at any depth, so that
		// every key nests under real parent objects.
		value = value.Union(value
			.Select(x => x.Key.AsMetaKey())
			.SelectMany(x => x.ParentKeys)
			.Distinct(MetaKey.Comparer)
			.Except(value.Select(x => x.Key.AsMetaKey()), MetaKey.Comparer)
			.Select(x => new ConfigurationItem(x, ConfigurationValueType.Node)));
		writer.WriteStartObject();
		var roots = value.GetRootItems();
		foreach (var item in roots) {
			// Each root gets the full item set, so the recursion can find the root's descendants.
			WriteJson(value, item, writer);
		}

		writer.WriteEndObject();
	}

	public override IEnumerable<IConfigurationItem>? ReadJson(JsonReader reader,
		Type objectType,
		IEnumerable<IConfigurationItem>? existingValue,
		bool hasExistingValue,
		JsonSerializer serializer) {
		// A JSON null gives an empty collection, not null.
		if (reader.TokenType == JsonToken.Null) {
			return [];
		}

		List<IConfigurationItem> items = [];
		// A Stack enumerates from the top down, so key.Reverse() gives the path root-first. After
		// pushing "a" and then "b", enumeration yields b, a, and the reversed path is a, b.
		var key = new Stack<string>();
		while (reader.Read()) {
			if (reader.TokenType == JsonToken.EndObject) {
				// Closing an object drops its name from the path; the root's closing brace finds the
				// stack empty and ends the read there.
				if (!key.TryPop(out _)) {
					break;
				}

				continue;
			}

			if (reader.TokenType == JsonToken.PropertyName) {
				key.Push(reader.Value!.ToString()!);
				// If no value follows, continue lets the loop's own Read end the walk.
				if (!reader.Read()) {
					continue;
				}

				// The List rule below runs only for scalar values. Two sibling objects such as
				// {"a":{"x":{},"y":{}}} leave "a" a Node.
				if (reader.TokenType == JsonToken.StartObject) {
					items.Add(new ConfigurationItem(new MetaKey(key.Reverse()), ConfigurationValueType.Node));
				} else {
					// A second value at the same depth makes the nearest item one level up a
					// List, the same rule the System.Text.Json reader follows.
					if (items.Count > 0 && items[^1].Level == key.Count) {
						// For {"a":{"b":1,"c":2}}: "a" is a Node at level 1 and "b" sits at level
						// 2. At "c", key.Count is 2 and the last item's level is 2, so "a" is
						// replaced by a List item with the same key. With a single child,
						// {"a":{"b":1}}, "a" stays a Node.
						var index = items.FindLastIndex(x => x.Level == key.Count - 1);
						if (index != -1) {
							if (items[index].Type != ConfigurationValueType.List) {
								items[index] = new ConfigurationItem(items[index].Key, ConfigurationValueType.List);
							}
						}
					}

					// The item holds the converted value and type of the current token.
					var (value, type) = JToken.Load(reader).GetValueAndType();
					items.Add(new ConfigurationItem(new MetaKey(key.Reverse()), value, type));
					// Only the scalar's own name is popped, so the stack again holds just the
					// enclosing object names.
					key.Pop();
				}
			}
		}

		return items;
	}

	protected virtual void WriteJson(IEnumerable<IConfigurationItem>? items,
		IConfigurationItem item,
		JsonWriter writer) {
		// Every recursive call makes its own list copy of the items.
		items = items?.ToList() ?? [];
		switch (item.Type) {
			case ConfigurationValueType.Bool:
				writer.WritePropertyName(item.Name);
				writer.WriteValue(item.GetBool());
				break;
			case ConfigurationValueType.DateTime:
				writer.WritePropertyName(item.Name);
				writer.WriteValue(item.GetDateTime());
				break;
			case ConfigurationValueType.Html:
				writer.WritePropertyName(item.Name);
				writer.WriteValue(item.GetHtml());
				break;
			case ConfigurationValueType.Int:
				writer.WritePropertyName(item.Name);
				writer.WriteValue(item.GetInt());
				break;
			// A List is written as a JSON object, not an array. Reading that object back gives a
			// List again only if it holds at least two scalar children.
			case ConfigurationValueType.List:
			case ConfigurationValueType.Node:
				writer.WritePropertyName(item.Name);
				writer.WriteStartObject();
				var children = items.GetItems(item.Key);
				foreach (var child in children) {
					WriteJson(items, child, writer);
				}

				writer.WriteEndObject();
				break;
			case ConfigurationValueType.Password:
				writer.WritePropertyName(item.Name);
				writer.WriteValue(item.GetPassword());
				break;
			case ConfigurationValueType.String:
				writer.WritePropertyName(item.Name);
				writer.WriteValue(item.GetString());
				break;
			case ConfigurationValueType.Undefined:
				writer.WritePropertyName(item.Name);
				writer.WriteValue(item.GetString());
				break;
			default:
				writer.WritePropertyName(item.Name);
				writer.WriteValue(item.GetString());
				break;
		}
	}
}
