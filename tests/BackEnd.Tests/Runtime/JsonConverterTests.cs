using System.Text.Json;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Json;
using Nj = Velletec.MetaService.Client.Json.Newtonsoft;

namespace BackEnd.Tests.Runtime;

public class JsonConverterTests
{
    private static readonly IConfigurationItem[] Items =
    [
        new ConfigurationItem("a.b", "1", ConfigurationValueType.Int),
        new ConfigurationItem("c.d.e", "x", ConfigurationValueType.String),
    ];

    private const string Hierarchical = """{"a":{"b":1},"c":{"d":{"e":"x"}}}""";
    private const string Flat = """{"a.b":1,"c.d.e":"x"}""";

    private static string Values(IEnumerable<IConfigurationItem> items) =>
        string.Join(";", items.Where(x => x.Type is not (ConfigurationValueType.Node or ConfigurationValueType.List)).Select(x => $"{x.Key}={x.Value}:{x.Type}"));

    [Fact]
    public void System_Text_Json_converters_write_and_read_back_items_at_any_depth()
    {
        var hierarchical = new JsonSerializerOptions { Converters = { new ConfigurationItemsHierarchicalConverter() } };
        var flat = new JsonSerializerOptions { Converters = { new ConfigurationItemsFlatConverter() } };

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

        Assert.Equal(["a", "a.b", "a.c"], items.Select(x => x.Key));
        Assert.Equal(ConfigurationValueType.List, items[0].Type);
        Assert.Equal(ConfigurationValueType.Bool, items[1].Type);
        Assert.Equal(ConfigurationValueType.DateTime, items[2].Type);
    }
}
