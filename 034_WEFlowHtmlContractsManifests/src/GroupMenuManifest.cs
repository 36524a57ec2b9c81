using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WE.Flow.Html.Contracts.Manifests
{
    public class GroupMenuManifest
    {

        // option to be defined in Framework
        [JsonConverter(typeof(StringEnumConverter))]
        public GroupMenuFunctionType FunctionType { get; set; }

        // needs to be an existing area
        public string Area { get; set; }

        // label to be shown in the floating bar menu in Framework. Doesn't have to exist as string in lang.xml
        public string Name { get; set; }

        /// <summary>
        /// If this is unset it stays zero.
        /// </summary>
        public int SortOrder { get; set; }

        public string AlternateAreaName { get; set; }
    }


}
