/*
 * Tests for the claims providers. Each test in the first group builds services through
 * ClaimsServices.Build over the shared stubs, registers one kind of claims provider, resolves it
 * and asks for the claims of a professional identity. The later tests wrap CountingProvider
 * directly in the caching, combining, filtering and distinct providers. CountingProvider returns a
 * fixed array and counts its calls, so those results depend only on the wrapper's own logic. The
 * person id filter is run directly on claim lists.
 */
using System.Globalization;
using System.Security.Claims;
using Cosmos.Api.Client.ResourceAgent;
using Cosmos.Authorization;
using Cosmos.Authorization.ClaimsProvider;
using Cosmos.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication;
using Velletec.Security.Authentication.Claims;
using Velletec.Security.Claims;
using static BackEnd.Tests.Claims.ClaimsServices;

namespace BackEnd.Tests.Claims;

/// <summary>
/// Joins the "stubs" xUnit collection, so this class shares the StubsFixture instance with the
/// other classes in it and does not run in parallel with them.
/// </summary>
[Collection("stubs")]
public class ClaimsProviderTests(StubsFixture f)
{
    /// <summary>
    /// A person id issued by something other than TSS. It is dropped when TSS also gives a person
    /// id and kept when TSS gives none.
    /// </summary>
    private static readonly Claim ForeignPersonId = new(PersonId, "190101010101", ClaimValueTypes.String, "Elsewhere");

    [Fact]
    public async Task The_claims_provider_chain_gives_a_signed_in_identity_its_TSS_claims()
    {
        // A null domain id means no constant domain provider is registered. The domain therefore
        // has to come from the domain id claim that the identity carries at the GetAsync call
        // below.
        using var services = Build(f, null, s => s.AddTssAuthorizationReader().AddClaimsProvider(Realm.Common));
        var provider = services.GetRequiredService<IAuthorizationClaimsProvider>();
        // Uses the same culture as the reader tests, since person ids are read in the current
        // culture's region.
        CultureInfo.CurrentCulture = new CultureInfo("sv-SE");

        // The identity carries the TSS domain id claim plus the foreign person id, and the call
        // passes no authorization context.
        var claims = (await provider.GetAsync(Professional("anna", new Claim(DomainIdClaim, TssDomain), ForeignPersonId))).ToList();

        Assert.Contains(claims, c => c.Type == ClaimTypes.Role && c.Value == "HCW.Nurse");
        Assert.Contains(claims, c => c.Type == TssUserId && c.Value == "anna");
        // TSS vouches for the person id, so the one from elsewhere goes.
        Assert.DoesNotContain(claims, c => c.Value == ForeignPersonId.Value);
        // The identity's domain was stored for the reader: its TSS source gave the TSS service's role names.
        Assert.Contains(claims, c => c.Type == TssRole && c.Value == """{"id":"HCW.Nurse","name":"Nurse"}""");
    }

    [Fact]
    public async Task The_Velletec_claims_provider_adapts_an_identity_token()
    {
        using var services = Build(f, null, s => s.AddTssAuthorizationReader().AddClaimsProvider(Realm.Common));
        // The same chain registration also exposes the identity-token interface. This test
        // resolves that interface instead of IAuthorizationClaimsProvider.
        var adapter = services.GetRequiredService<IClaimsProvider>();
        // The token's domain is the agent domain, so the resource agent answers. Its single role,
        // HCW.Admin, is the one the claims are narrowed to.
        var token = new IdentityToken("key-1", new Dictionary<string, string>
        {
            [IdentityTokenPropertyKeys.Actor] = "Actor_Professional",
            [IdentityTokenPropertyKeys.UserId] = "bertil",
            [IdentityTokenPropertyKeys.Domain] = AgentDomain,
        }, ["HCW.Admin"]);

        var claims = (await adapter.GetAsync(token, "idp")).ToList();

        Assert.IsType<ClaimsProviderAdapter>(adapter);
        // The token's role goes into the authorization context: only that role's claims come back.
        Assert.Contains(claims, c => c.Type == ClaimTypes.Role && c.Value == "HCW.Admin");
        // The Nurse role is missing here even though HCW.Nurse appears as a role claim in the
        // other tests, which shows that the token's role restricts the result.
        Assert.DoesNotContain(claims, c => c.Type == ClaimTypes.Role && c.Value == "HCW.Nurse");
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task The_API_claims_provider_reads_the_claims_API_for_the_user_of_its_token(bool useCache)
    {
        // The claims API base address is looked up in the meta service under the given key. The
        // theory runs with the cache on and off, and both must give the same claims.
        using var services = Build(f, null, s => s.AddApiClaimsProvider(o =>
        {
            o.ApiBaseUriMetaKey = "mak://we_claims_api";
            o.Audience = "WE.Claims.Api";
            o.UseCache = useCache;
        }));
        var provider = services.GetRequiredService<IAuthorizationClaimsProvider>();
        var identity = Professional("anna", new Claim(DomainIdClaim, TssDomain));

        var all = (await provider.GetAsync(identity)).ToList();
        // Asks again with the role narrowed to HCW.Admin, so the two results differ only by
        // context.
        var asAdmin = await provider.GetAsync(identity, new AuthorizationContext { ["role"] = "HCW.Admin" });

        Assert.Contains(all, c => c.Type.EndsWith("/group") && c.Value == "Ward12" && c.Issuer == "ClaimsApi");
        Assert.Contains(all, c => c.Type.EndsWith("/function") && c.Value == "CARE+care/medication");
        // Under HCW.Admin none of the function claims that the unrestricted call returned are
        // present.
        Assert.DoesNotContain(asAdmin, c => c.Type.EndsWith("/function"));
    }

    [Fact]
    public async Task The_EC_Common_API_provider_joins_the_chain_through_its_factory()
    {
        // Adds the EC Common API factory to ClaimsProviderFactories. Its claims then come back
        // alongside the TSS reader's claims in one result, and the issuers tell the two sources
        // apart.
        using var services = Build(f, null, s => s.AddTssAuthorizationReader().AddClaimsProvider(Realm.Common,
            o => o.ClaimsProviderFactories.Add(ClaimsProviderOptions.CreateEcCommonApiClaimsProvider)));
        var provider = services.GetRequiredService<IAuthorizationClaimsProvider>();

        var claims = await provider.GetAsync(Professional("bertil", new Claim(DomainIdClaim, TssDomain)));

        Assert.Contains(claims, c => c.Type.EndsWith("/function") && c.Value == "ADM+admin/audit" && c.Issuer == "ClaimsApi");
        Assert.Contains(claims, c => c.Type == ClaimTypes.Role && c.Value == "HCW.Admin" && c.Issuer == "ProcapitaTss");
    }

    [Fact]
    public async Task The_resource_agent_provider_reads_the_realm_it_is_given()
    {
        // The agent domain is fixed by a constant provider, and the realm comes from the options
        // configured here.
        using var services = Build(f, AgentDomain, s => s.AddResourceAgentClient()
            .Configure<ResourceAgentClaimsProviderOptions>(o => o.Realm = Realm.Common));
        // ResourceAgentClaimsProvider is created through ActivatorUtilities, which fills its
        // constructor from these services without it being registered.
        var provider = ActivatorUtilities.CreateInstance<ResourceAgentClaimsProvider>(services);

        var claims = (await provider.GetAsync(Professional("bertil"), new AuthorizationContext { ["role"] = "HCW.Admin" })).ToList();

        Assert.Contains(claims, c => c.Type == ClaimTypes.Role && c.Value == "HCW.Admin" && c.Issuer == "ProcapitaTss");
        Assert.DoesNotContain(claims, c => c.Type == ClaimTypes.Role && c.Value == "HCW.Nurse");
        // An identity with no claims, asked with an empty context, gives an empty result rather
        // than an exception.
        Assert.Empty(await provider.GetAsync(new ClaimsIdentity(), AuthorizationContext.Empty));
    }

    [Fact]
    public async Task The_cached_provider_asks_once_per_identity_and_context()
    {
        // Nothing extra is registered. The cache only needs the configuration manager that Build
        // already provides.
        using var services = Build(f, TssDomain, _ => { });
        var inner = new CountingProvider(new Claim(ClaimTypes.Role, "HCW.Nurse"));
        // A fresh MemoryCache means no entry from another test can be hit.
        var cached = new CachedClaimsProvider(inner, services.GetRequiredService<IConfigurationManager>(),
            new Microsoft.Extensions.Caching.Memory.MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions()));
        var identity = Professional("anna");

        // The four calls are: a miss (1), the same identity and context as a hit, a new context as
        // a miss (2), and another user as a miss (3). That gives the 3 asserted below.
        await cached.GetAsync(identity);
        var again = await cached.GetAsync(identity);
        await cached.GetAsync(identity, new AuthorizationContext { ["role"] = "HCW.Admin" });
        await cached.GetAsync(Professional("bertil"));

        Assert.Equal("HCW.Nurse", again.Single().Value);
        Assert.Equal(3, inner.Calls);
    }

    [Fact]
    public async Task Combine_merges_equal_claims_filter_keeps_what_it_is_told_and_distinct_drops_repeats()
    {
        var a = new CountingProvider(new Claim(ClaimTypes.Role, "A", ClaimValueTypes.String, "one"), new Claim(ClaimTypes.Uri, "u"));
        var b = new CountingProvider(new Claim(ClaimTypes.Role, "A", ClaimValueTypes.String, "two"), new Claim(ClaimTypes.Role, "B"));
        var identity = new ClaimsIdentity();

        // a gives Role A from "one" and Uri u, and b gives Role A from "two" and Role B. Combining
        // gives 3 claims: the two Role A claims count as equal despite their issuers, and the
        // first provider's copy is kept.
        var combined = (await new CombineClaimsProvider([a, b]).GetAsync(identity)).ToList();
        // KeepClaimTypes(Uri) leaves only the Uri claim out of the 3 combined claims.
        var filtered = await new FilterClaimsProvider(new CombineClaimsProvider([a, b]), ClaimsFilter.KeepClaimTypes(ClaimTypes.Uri)).GetAsync(identity);
        // The duplicate t=v is dropped, and the remaining claims keep their first-seen order: v,
        // then w.
        var distinct = await new DistinctClaimsProvider(new CountingProvider(new Claim("t", "v"), new Claim("t", "v"), new Claim("t", "w"))).GetAsync(identity);

        Assert.Equal(3, combined.Count);
        Assert.Equal("one", combined.Single(c => c.Value == "A").Issuer);
        Assert.Equal(["u"], filtered.Select(c => c.Value));
        Assert.Equal(["v", "w"], distinct.Select(c => c.Value));
    }

    [Fact]
    public void The_person_id_filter_drops_foreign_person_ids_only_when_TSS_gave_one()
    {
        // The issuer string marks this claim as coming from TSS, which is what the filter checks
        // for.
        var tss = new Claim(PersonId, "191212121212", ClaimValueTypes.String, "ProcapitaTss");

        var withTss = TssPersonIdClaimsFilter.Instance.Filter([ForeignPersonId, tss]);
        var withoutTss = TssPersonIdClaimsFilter.Instance.Filter([ForeignPersonId]);

        Assert.Equal([tss.Value], withTss.Select(c => c.Value));
        Assert.Equal([ForeignPersonId.Value], withoutTss.Select(c => c.Value));
    }

    /// <summary>
    /// A stub inner provider that hands back the same claim array on each call and counts how often
    /// it is asked.
    /// </summary>
    private sealed class CountingProvider(params Claim[] claims) : IAuthorizationClaimsProvider
    {
        public int Calls { get; private set; }

        public Task<IEnumerable<Claim>> GetAsync(ClaimsIdentity identity, AuthorizationContext context)
        {
            Calls++;
            return Task.FromResult<IEnumerable<Claim>>(claims);
        }
    }
}
