/*
 * Round-trips configuration items through the System.Text.Json and Newtonsoft converters in two
 * shapes. In the hierarchical shape dotted keys become nested objects, and in the flat shape each
 * key stays a single property. Values reduces items to "key=value:type" text and drops Node and
 * List entries, so lists that are written and read back compare equal even though reading adds
 * parent entries. The remaining tests pin down type inference on read and check that a converter
 * applied to a property consumes only that property's value.
 */
using System.Globalization;
using System.Text.Json;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Json;
using Nj = Velletec.MetaService.Client.Json.Newtonsoft;

namespace BackEnd.Tests.Runtime;

public class JsonConverterTests
{
    /// <summary>
    /// Two leaves at depths two and three. "a.b" is typed Int and is written as the number 1;
    /// "c.d.e" is written as the string "x".
    /// </summary>
    private static readonly IConfigurationItem[] Items =
    [
        new ConfigurationItem("a.b", "1", ConfigurationValueType.Int),
        new ConfigurationItem("c.d.e", "x", ConfigurationValueType.String),
    ];

    private const string Hierarchical = """{"a":{"b":1},"c":{"d":{"e":"x"}}}""";
    private const string Flat = """{"a.b":1,"c.d.e":"x"}""";

    /// <summary>
    /// Node and List entries are parents created when nested JSON is read. Filtering them out
    /// leaves only leaf values to compare.
    /// </summary>
    private static string Values(IEnumerable<IConfigurationItem> items) =>
        string.Join(";", items.Where(x => x.Type is not (ConfigurationValueType.Node or ConfigurationValueType.List)).Select(x => $"{x.Key}={x.Value}:{x.Type}"));

    [Fact]
    public void System_Text_Json_converters_write_and_read_back_items_at_any_depth()
    {
        var hierarchical = new JsonSerializerOptions { Converters = { new ConfigurationItemsHierarchicalConverter() } };
        var flat = new JsonSerializerOptions { Converters = { new ConfigurationItemsFlatConverter() } };

        // The type argument makes IEnumerable<IConfigurationItem>, not the array type, the type
        // being serialized.
        Assert.Equal(Hierarchical, JsonSerializer.Serialize<IEnumerable<IConfigurationItem>>(Items, hierarchical));
        Assert.Equal(Flat, JsonSerializer.Serialize<IEnumerable<IConfigurationItem>>(Items, flat));
        Assert.Equal(Values(Items), Values(JsonSerializer.Deserialize<IEnumerable<IConfigurationItem>>(Hierarchical, hierarchical)!));
        Assert.Equal(Values(Items), Values(JsonSerializer.Deserialize<IEnumerable<IConfigurationItem>>(Flat, flat)!));
    }

    [Fact]
    public void Newtonsoft_converters_write_and_read_back_items_at_any_depth()
    {
        var hierarchical = new Nj.ConfigurationItemsHierarchicalConverter();
        var flat = new Nj.ConfigurationItemsFlatConverter();

        Assert.Equal(Hierarchical, Newtonsoft.Json.JsonConvert.SerializeObject(Items, hierarchical));
        Assert.Equal(Flat, Newtonsoft.Json.JsonConvert.SerializeObject(Items, flat));
        Assert.Equal(Values(Items), Values(Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<IConfigurationItem>>(Hierarchical, hierarchical)!));
        Assert.Equal(Values(Items), Values(Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<IConfigurationItem>>(Flat, flat)!));
    }

    [Fact]
    public void Reading_sibling_values_turns_their_parent_node_into_a_list()
    {
        var options = new JsonSerializerOptions { Converters = { new ConfigurationItemsHierarchicalConverter() } };

        var items = JsonSerializer.Deserialize<IEnumerable<IConfigurationItem>>("""{"a":{"b":true,"c":"2020-01-02"}}""", options)!.ToList();

        // "a" has two leaf children and is read as a List entry placed before them, in document
        // order.
        Assert.Equal(["a", "a.b", "a.c"], items.Select(x => x.Key));
        Assert.Equal(ConfigurationValueType.List, items[0].Type);
        // The JSON true is read as Bool, and the ISO date text "2020-01-02" as DateTime.
        Assert.Equal(ConfigurationValueType.Bool, items[1].Type);
        Assert.Equal(ConfigurationValueType.DateTime, items[2].Type);
    }

    [Fact]
    public void Numbers_and_dates_are_read_as_invariant_text_and_only_ISO_text_is_a_date()
    {
        // nb-NO uses a comma as its decimal separator, so culture-bound parsing would show in the
        // results. The finally block restores the culture even if an assertion fails.
        var saved = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("nb-NO");
        try
        {
            var options = new JsonSerializerOptions { Converters = { new ConfigurationItemsFlatConverter() } };
            var items = JsonSerializer.Deserialize<IEnumerable<IConfigurationItem>>("""{"n":-5,"ver":"1.2.3","t":"12:30","s":"3/4"}""", options)!;
            var newtonsoft = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<IConfigurationItem>>("""{"when":"2020-01-02T03:04:05Z","f":1.5}""", new Nj.ConfigurationItemsFlatConverter())!;

            // -5 is read as Int. "1.2.3", "12:30" and "3/4" stay String rather than being taken as
            // version, time or date text.
            Assert.Equal("n=-5:Int;ver=1.2.3:String;t=12:30:String;s=3/4:String", Values(items));
            // ISO text ending in Z becomes DateTime, written back with seven fraction digits. 1.5
            // is read as the String "1.5", with a point despite nb-NO.
            Assert.Equal("when=2020-01-02T03:04:05.0000000Z:DateTime;f=1.5:String", Values(newtonsoft));
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }

    /// <summary>
    /// Holder: Places items next to another property, so a test can see whether the converter stops
    /// at the end of its own value.
    /// </summary>
    public sealed class Holder
    {
        public IEnumerable<IConfigurationItem>? Items { get; set; }
        public string? Other { get; set; }
    }

    /// <summary>
    /// In the third case the flat Newtonsoft converter must turn a JSON null into an empty
    /// sequence, since Values over it is expected to give "".
    /// </summary>
    [Theory]
    [InlineData("System.Text.Json", """{"Items":{"a":{"b":1}},"Other":"x"}""", "a.b=1:Int")]
    [InlineData("Newtonsoft", """{"Items":{"a":{"b":1}},"Other":"x"}""", "a.b=1:Int")]
    [InlineData("Newtonsoft flat", """{"Items":null,"Other":"x"}""", "")]
    public void A_converter_on_a_property_reads_its_own_value_only(string converter, string json, string expected)
    {
        var holder = converter switch
        {
            "System.Text.Json" => JsonSerializer.Deserialize<Holder>(json, new JsonSerializerOptions { Converters = { new ConfigurationItemsHierarchicalConverter() } })!,
            "Newtonsoft" => Newtonsoft.Json.JsonConvert.DeserializeObject<Holder>(json, new Nj.ConfigurationItemsHierarchicalConverter())!,
            _ => Newtonsoft.Json.JsonConvert.DeserializeObject<Holder>(json, new Nj.ConfigurationItemsFlatConverter())!,
        };

        // Other must still read "x". If a converter read past the Items value, it would consume or
        // break this property.
        Assert.Equal(expected, Values(holder.Items!));
        Assert.Equal("x", holder.Other);
    }
}
