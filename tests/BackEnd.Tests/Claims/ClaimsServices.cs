using System.Security.Claims;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Configuration;

namespace BackEnd.Tests.Claims;

/// <summary>Services as an application has them: configuration and meta client from the stubs' meta service.</summary>
internal static class ClaimsServices
{
    /// <summary>A domain whose Common.Databases.TSS.Source is set: served by the TSS service.</summary>
    public const string TssDomain = "1001";

    /// <summary>A domain without a TSS source: served by the resource agent.</summary>
    public const string AgentDomain = "1002";

    public const string TssUserId = "http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid";
    public const string PersonId = "http://schemas.zaltaria.net/2013/03/identity/claims/personid";
    public const string DomainIdClaim = "http://schemas.zaltaria.net/2013/03/identity/claims/domainid";
    public const string TssRole = "http://schemas.zaltaria.net/2013/03/identity/claims/tssrole";

    /// <param name="domainId">The current domain, or null to take it from the accessor (as requests do).</param>
    public static ServiceProvider Build(StubsFixture stubs, string? domainId, Action<IServiceCollection> add)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(stubs.Settings())
            .AddMetaService()
            .Build();
        var services = new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddLogging();
        if (domainId != null)
        {
            services.AddSingleton<IConfigurationDomainIdProvider>(new ConstantConfigurationDomainIdProvider(domainId));
        }
        services.AddMetaService();
        services.AddPrincipalProvider();
        add(services);
        var provider = services.BuildServiceProvider();
        provider.InitializeMetaServiceConfigurationProvider();
        return provider;
    }

    /// <summary>A signed-in professional as the sign-in gives it.</summary>
    public static ClaimsIdentity Professional(string userId, params Claim[] more) => new(
        new[]
        {
            new Claim(ClaimTypes.Actor, "Actor_Professional"),
            new Claim(TssUserId, userId),
        }.Concat(more), "test");
}
