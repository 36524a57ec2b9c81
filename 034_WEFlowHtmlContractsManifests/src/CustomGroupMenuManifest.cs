using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WE.Flow.Html.Contracts.Manifests
{
    public class CustomGroupMenuManifest
    {

        // option to be defined in Framework
        [JsonConverter(typeof(StringEnumConverter))]
        public CustomGroupMenuFunctionType FunctionType { get; set; }

        // needs to be an existing area
        public string Area { get; set; }

        // label to be shown in the floating bar menu in Framework. Doesn't have to exist as string in lang.xml
        public string Name { get; set; }

    }
}
