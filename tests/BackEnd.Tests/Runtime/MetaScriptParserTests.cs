using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Script;
using Velletec.MetaService.Client.Script.Providers;

namespace BackEnd.Tests.Runtime;

public class MetaScriptParserTests
{
    [Fact]
    public async Task ParseScriptsAsync_reads_keys_system_values_and_domain_values_from_an_assembly_resource()
    {
        var provider = new AssemblyResourceScriptProvider(typeof(MetaScriptParserTests).Assembly, postfix: "sample.meta");

        var result = Assert.Single(await new MetaScriptParser().ParseScriptsAsync(provider));

        Assert.EndsWith("sample.meta", result.Source);
        var key = Assert.Single(result.KeyConfigurations);
        Assert.Equal(("Runtime.Sample.Greeting", ConfigurationValueType.String, BindingType.Public, false, ValueRealm.SystemAndDomain),
            (key.Key, key.Type, key.Binding, key.HasCulture, key.ValueRealm));
        var system = Assert.Single(result.SystemItemConfigurations);
        Assert.Equal(("hello from the system", Visibility.Visible), (system.Value, system.Visibility));
        Assert.Equal("hej", Assert.Single(result.DomainItemConfigurations["alpha"]).Value);
    }

    [Theory]
    [InlineData("AddMetaKey|A.B|String|Public|Global\nNoSuchVerb|x", 2, "Invalid command")]
    [InlineData("// domain value before any SetDomain\nAddDomainValue|*-*|A.B|x", 2, "system domain")]
    [InlineData("AddMetaKey|A.B|NoSuchType|Public|Global", 1, "'type'")]
    public async Task A_bad_line_raises_ParseException_with_source_and_line(string script, int line, string message)
    {
        var error = await Assert.ThrowsAsync<ParseException>(() =>
            new MetaScriptParser().ParseScriptsAsync(new StringScriptProvider(script, "inline")));

        Assert.Equal("inline", error.Data["Source"]);
        Assert.Equal(line.ToString(), error.Data["LineNumber"]);
        Assert.Contains(message, error.Message);
    }

    [Fact]
    public async Task A_CRLF_split_across_reads_counts_as_one_line_ending()
    {
        // The first line fills the 4 KB read up to its '\r', so the '\n' comes in the next read.
        var script = "//" + new string('x', 4093) + "\r\nBogus|x";

        var error = await Assert.ThrowsAsync<ParseException>(() =>
            new MetaScriptParser().ParseScriptsAsync(new StringScriptProvider(script, "inline")));

        Assert.Equal("2", error.Data["LineNumber"]);
    }
}
