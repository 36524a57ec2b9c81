/*
 * Naming policy that returns every name unchanged, used when the options set none.
 */
using System.Text.Json;

namespace Velletec.MetaService.Client.Json;

internal class JsonDefaultNamingPolicy : JsonNamingPolicy {
	private JsonDefaultNamingPolicy() {
	}

	public static JsonNamingPolicy Instance { get; } = new JsonDefaultNamingPolicy();

	public override string ConvertName(string name) {
		return name;
	}
}
