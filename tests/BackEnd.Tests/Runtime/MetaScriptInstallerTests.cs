using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;
using Velletec.MetaService.Client.Script;
using Velletec.MetaService.Client.Script.Providers;

namespace BackEnd.Tests.Runtime;

[Collection("stubs")]
public class MetaScriptInstallerTests(StubsFixture stubs)
{
    private IConfigurationManager Manager() => new ServiceCollection()
        .AddSingleton(stubs.Configuration())
        .AddMetaService()
        .BuildServiceProvider()
        .GetRequiredService<IConfigurationManager>();

    private static async Task<ScriptParseResult> ParseFileAsync(string script)
    {
        var path = Path.Combine(Path.GetTempPath(), $"runtime-{Guid.NewGuid():N}.meta");
        await File.WriteAllTextAsync(path, script);
        try
        {
            return Assert.Single(await new MetaScriptParser().ParseScriptsAsync(new FileScriptProvider(path)));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task A_script_from_a_file_is_installed_into_the_meta_service_and_read_back()
    {
        var parsed = await ParseFileAsync("""
            AddMetaKey|Runtime.Script.Greeting|String|Public|Global
            AddSystemValue|Visible|*-*|Runtime.Script.Greeting|hello from a file
            SetDomain|1002
            AddDomainValue|Visible|*-*|Runtime.Script.Greeting|hallo
            """);

        var result = await new MetaScriptInstaller(parsed).WriteTo(Manager());

        Assert.True(result.Success);
        var text = new StringWriter();
        result.WriteTo(text);
        Assert.Contains("Domain: 1002", text.ToString());
        Assert.DoesNotMatch(@"Failures during saves/updates:\s+[1-9]", text.ToString());
        var manager = Manager();
        Assert.Equal("hello from a file", await (await manager.GetSystemReaderAsync()).GetStringAsync("Runtime.Script.Greeting"));
        Assert.Equal("hallo", await (await manager.GetReaderAsync("1002")).GetStringAsync("Runtime.Script.Greeting"));
    }
}
