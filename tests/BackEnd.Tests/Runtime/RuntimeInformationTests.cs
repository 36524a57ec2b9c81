using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Velletec.Runtime.Abstractions;
using Velletec.Runtime.Options;

namespace BackEnd.Tests.Runtime;

public class RuntimeInformationTests
{
    private static IRuntimeInformation Build(string? deployRoles, Action<RuntimeInformationOptions>? configure = null)
    {
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["DeployRoles"] = deployRoles })
            .Build());
        if (configure is null)
            services.AddRuntimeInformation();
        else
            services.AddRuntimeInformation(configure);
        return services.BuildServiceProvider().GetRequiredService<IRuntimeInformation>();
    }

    [Fact]
    public void AddRuntimeInformation_reads_the_contexts_from_DeployRoles()
    {
        var runtime = Build("web,, internal");

        Assert.Equal(["web", "internal"], runtime.GetRuntimeContexts().Select(x => x.Name));
        Assert.Equal("web", runtime.GetSecurityRuntimeContext()!.ToString());
    }

    [Fact]
    public void No_DeployRoles_gives_no_context_and_no_security_context()
    {
        var runtime = Build(null);

        Assert.Empty(runtime.GetRuntimeContexts());
        Assert.Null(runtime.GetSecurityRuntimeContext());
    }

    [Fact]
    public void UseInUnitTesting_replaces_the_configured_roles_and_the_last_call_wins()
    {
        var runtime = Build("web", o => o
            .UseInUnitTesting(RuntimeContext.Create("a"))
            .UseInUnitTesting(RuntimeContext.Create("test")));

        Assert.Equal("test", Assert.Single(runtime.GetRuntimeContexts()).Name);
    }
}
