/*
 * Holds a string key/value pair serialized as "key" and "value" by both Newtonsoft.Json and
 * System.Text.Json; setters turn null into empty strings, and IsEmpty, left out of serialization,
 * is true only when both are empty.
 */
using Newtonsoft.Json;

using System.Text.Json.Serialization;

namespace Velletec.Deployment.Operational.Api.Information.Models
{
    public class AppSetting
    {


        string _key;
        string _value;

        AppSetting() : this(string.Empty, string.Empty)
        {

        }


        public AppSetting(string key, string value)
        {

            Key = key;
            Value = value;
        }


        /// <summary>
        /// Each access builds a new instance through the private parameterless constructor.
        /// </summary>
        public static AppSetting Empty => new AppSetting();


        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public bool IsEmpty { get => string.IsNullOrEmpty(Key) && string.IsNullOrEmpty(Value); }


        [JsonProperty(PropertyName = "key")]
        [JsonPropertyName("key")]
        public string Key { get => _key; set => _key = (value ?? string.Empty); }

        [JsonProperty(PropertyName = "value")]
        [JsonPropertyName("value")]
        public string Value { get => _value; set => _value = (value ?? string.Empty); }
    }
}
