/*
 * Converts values of T to and from JSON text with JsonConvert's default settings; Deserialize can
 * return null.
 */
namespace Velletec.MetaService.Client;

using Abstractions;
using Newtonsoft.Json;

internal class JsonStringSerializer<T> : IStringSerializer<T>
{
	// Methods
	public string Serialize(T value)
	{
		return JsonConvert.SerializeObject(value);
	}
			
	public T? Deserialize(string value)
	{
		return JsonConvert.DeserializeObject<T>(value);
	}
}
