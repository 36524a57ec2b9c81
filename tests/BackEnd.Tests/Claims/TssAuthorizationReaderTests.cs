/*
 * Tests the TSS authorization reader in both kinds of domain: one with a TSS source, served by the
 * TSS service, and one without, served by the resource agent. The Reader helper fixes the domain
 * with a constant provider and returns the service provider so the caller's using disposes it. The
 * tests cover the reader's claim, profile, role, URL and access entry points, which actors get
 * claims, how special characters in values survive, the locked flag, and refusal when the
 * configuration does not read the meta service.
 */
using System.Globalization;
using System.Security.Claims;
using Cosmos.Authorization;
using Cosmos.Authorization.TSS.Client;
using Cosmos.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using static BackEnd.Tests.Claims.ClaimsServices;

namespace BackEnd.Tests.Claims;

[Collection("stubs")]
public class TssAuthorizationReaderTests(StubsFixture f)
{
    /// <summary>
    /// Returns the provider for disposal and hands back the reader through the out parameter.
    /// </summary>
    private ServiceProvider Reader(string domainId, out ITssAuthorizationReader reader)
    {
        var services = Build(f, domainId, s => s.AddTssAuthorizationReader());
        reader = services.GetRequiredService<ITssAuthorizationReader>();
        return services;
    }

    [Fact]
    public async Task In_a_domain_with_a_TSS_source_the_TSS_service_gives_roles_urls_functions_and_profile()
    {
        using var services = Reader(TssDomain, out var reader);
        // Person ids are read in the culture's region (Swedish here).
        CultureInfo.CurrentCulture = new CultureInfo("sv-SE");

        // Exercises four entry points: claims for an identity, a profile by person id, the roles
        // holding a URL, and the URLs of a role.
        var claims = (await reader.GetClaimsAsync(Professional("anna"), AuthorizationContext.Empty)).ToList();
        var profile = (await reader.GetUserProfileClaimsAsync("19121212-1212")).ToList();
        var rolesOfUrl = await reader.GetRoleClaimsByUrlAsync("care/journal");
        var urlsOfRole = await reader.GetUrlClaimsByRoleAsync("HCW.Admin");

        // Every claim returned for the identity carries the same TSS issuer.
        Assert.All(claims, c => Assert.Equal("ProcapitaTss", c.Issuer));
        Assert.Contains(claims, c => c.Type == ClaimTypes.Role && c.Value == "HCW.Nurse");
        Assert.Contains(claims, c => c.Type == TssRole && c.Value == """{"id":"HCW.Nurse","name":"Nurse"}""");
        Assert.Contains(claims, c => c.Type == ClaimTypes.Uri && c.Value == "care/journal");
        Assert.Contains(claims, c => c.Type.EndsWith("/function") && c.Value == "CARE+care/patients+view=list");
        // Hyphens are stripped before comparing, so the check passes whether or not the formatted
        // id contains a separator.
        Assert.Contains(claims, c => c.Type == PersonId && c.Value.Replace("-", "").EndsWith("1212121212"));
        Assert.Equal("anna", profile.Single(c => c.Type == TssUserId).Value);
        Assert.Contains(profile, c => c.Type.EndsWith("/tsspersonname") && c.Value == "Anna Andersson");
        // The retired role holds the URL too, but only enabled roles count.
        Assert.Equal(["""{"id":"HCW.Nurse","name":"Nurse"}"""], rolesOfUrl.Select(c => c.Value));
        Assert.Equal(["admin/users"], urlsOfRole.Select(c => c.Value));
        // Access is checked with wildcard URL filters, and the same user is allowed under one
        // prefix and refused under the other.
        Assert.True(await reader.HasAccessToUrl("anna", "care/*"));
        Assert.False(await reader.HasAccessToUrl("anna", "admin/*"));
    }

    [Fact]
    public async Task In_a_domain_without_a_TSS_source_the_resource_agent_answers()
    {
        using var services = Reader(AgentDomain, out var reader);

        var claims = (await reader.GetClaimsAsync(Professional("anna"), AuthorizationContext.Empty)).ToList();
        var rolesOfUrl = await reader.GetRoleClaimsByUrlAsync("care/journal");

        Assert.Contains(claims, c => c.Type == ClaimTypes.Role && c.Value == "HCW.Nurse" && c.Issuer == "ProcapitaTss");
        Assert.Contains(claims, c => c.Type == PersonId && c.Value == "19121212-1212");
        // The resource agent gives the role id as its name, whereas the TSS domain gives the name
        // "Nurse".
        Assert.Contains(rolesOfUrl, c => c.Type == TssRole && c.Value == """{"id":"HCW.Nurse","name":"HCW.Nurse"}""");
        Assert.False(await reader.HasAccessToUrl("anna", "admin/*"));
    }

    [Theory]
    [InlineData("care/*", true)]
    [InlineData("care/*&x=1", false)]
    public async Task The_resource_agent_matches_the_whole_url_filter(string filter, bool expected)
    {
        using var services = Reader(AgentDomain, out var reader);

        // Adding "&x=1" makes the match fail, so the whole filter string has to match and not just
        // its prefix.
        Assert.Equal(expected, await reader.HasAccessToUrl("anna", filter));
    }

    [Theory]
    [InlineData(TssDomain)]
    [InlineData(AgentDomain)]
    public async Task Only_professionals_get_claims(string domainId)
    {
        using var services = Reader(domainId, out var reader);
        // Same user id as the professional tests but with the citizen actor, so only the actor
        // claim decides the outcome.
        var citizen = new ClaimsIdentity([new Claim(ClaimTypes.Actor, "Actor_Citizen"), new Claim(TssUserId, "anna")], "test");

        Assert.Empty(await reader.GetClaimsAsync(citizen, AuthorizationContext.Empty));
    }

    [Fact]
    public async Task A_role_lookup_gives_only_that_role_and_nothing_for_a_role_the_user_lacks()
    {
        using var services = Reader(TssDomain, out var reader);

        var admin = (await reader.GetClaimsByRoleAsync("bertil", "HCW.Admin")).ToList();
        var lacking = await reader.GetClaimsByRoleAsync("anna", "HCW.Admin");
        // The role is also narrowed through the context key "role", and that path must exclude the
        // Nurse role as well.
        var byContext = await reader.GetClaimsAsync(Professional("bertil"), new AuthorizationContext { ["role"] = "HCW.Admin" });

        Assert.Equal(["HCW.Admin"], admin.Where(c => c.Type == ClaimTypes.Role).Select(c => c.Value));
        Assert.Empty(lacking);
        Assert.DoesNotContain(byContext, c => c.Type == ClaimTypes.Role && c.Value == "HCW.Nurse");
    }

    [Theory]
    [InlineData("/function", "P1+care/x+next=/y?z=1")]
    [InlineData("/tssuserdescription", "Nurse | ward 12")]
    [InlineData("/tssrole", """{"id":"HCW.Ward","name":"Ward | 12"}""")]
    public async Task TSS_values_keep_their_second_question_mark_and_their_pipes(string type, string value)
    {
        using var services = Reader(TssDomain, out var reader);

        // These values contain a second '?' and '|' characters, and each must reach the claim
        // unchanged.
        var claims = await reader.GetClaimsAsync(Professional("dave"), AuthorizationContext.Empty);

        Assert.Contains(claims, c => c.Type.EndsWith(type) && c.Value == value);
    }

    [Fact]
    public async Task A_user_disabled_in_TSS_gets_the_locked_claim()
    {
        using var services = Reader(TssDomain, out var reader);

        var profile = await reader.GetUserProfileClaimsAsync("cecilia");

        // The flag's value is bool.TrueString, "True".
        Assert.Contains(profile, c => c.Type.EndsWith("/userlocked") && c.Value == bool.TrueString);
    }

    [Fact]
    public async Task Configuration_that_does_not_read_the_meta_service_is_refused()
    {
        // Unlike Build, the configuration is used as the fixture gives it, without AddMetaService
        // on the configuration builder and without InitializeMetaServiceConfigurationProvider.
        var services = new ServiceCollection()
            .AddSingleton(f.Configuration())
            .AddLogging();
        services.AddMetaService();
        services.AddSingleton<Velletec.MetaService.Client.Abstractions.IConfigurationDomainIdProvider>(
            new Velletec.MetaService.Client.Abstractions.ConstantConfigurationDomainIdProvider(TssDomain));
        using var provider = services.AddTssAuthorizationReader().BuildServiceProvider();

        // Both the resolution and the call run inside the lambda, so the exception may come from
        // either one.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            provider.GetRequiredService<ITssAuthorizationReader>().GetClaimsAsync("anna"));

        // The message names MetaService, which tells the reader of the error what is missing.
        Assert.Contains("MetaService", error.Message);
    }
}
