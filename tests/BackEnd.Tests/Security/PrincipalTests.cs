using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Velletec.Security.Authentication;
using Velletec.Security.Authentication.Claims;
using Velletec.Security.Authentication.Principal;
using Velletec.Security.Claims;
using Velletec.Security.Principal.Abstractions;

namespace BackEnd.Tests.Security;

public class PrincipalTests
{
    private static IIdentityToken Token(params (string Key, string Value)[] properties) =>
        new IdentityToken("key-1", properties.Select(p => new KeyValuePair<string, string>(p.Key, p.Value)), ["HCW.Nurse"]);

    private static IPrincipalCreator Creator() =>
        new ServiceCollection().AddPrincipalCreator().BuildServiceProvider().GetRequiredService<IPrincipalCreator>();

    [Fact]
    public async Task Principal_creator_runs_the_default_and_added_claim_actions()
    {
        var parameters = new CreatePrincipalParameters { AuthenticationType = "Cookies" };
        parameters.ClaimActions.MapProperty("urn:ward", "Ward");
        parameters.ClaimActions.Add(new Claim("urn:static", "yes"));
        parameters.ClaimActions.Add(new CustomClaimAction("urn:roles", t => string.Join(",", t.Roles)));
        parameters.ClaimActions.Remove(ClaimTypes.Surname);
        parameters.ClaimActions.DeleteClaim(ClaimTypes.GivenName);

        var principal = await Creator().CreateAsync(
            Token(("UserId", "anna"), ("PersonId", "191212121212"), ("FirstName", "Anna"), ("LastName", "Andersson"), ("Ward", "12"), ("Domain", "d1")),
            parameters, "WelfareIDP");

        Assert.Equal("Cookies", principal.Identity!.AuthenticationType);
        Assert.Equal("191212121212", principal.FindFirstValue(ClaimTypes.Name));
        Assert.Equal("anna", principal.FindFirstValue(VelletecClaimTypes.TssUserId));
        Assert.Equal("d1", principal.FindFirstValue(VelletecClaimTypes.DomainId));
        Assert.Equal("Anna Andersson", principal.FindFirstValue(VelletecClaimTypes.PersonName));
        Assert.Equal(("12", "yes", "HCW.Nurse"), (principal.FindFirstValue("urn:ward"), principal.FindFirstValue("urn:static"), principal.FindFirstValue("urn:roles")));
        Assert.Null(principal.FindFirst(ClaimTypes.Surname));
        Assert.Null(principal.FindFirst(ClaimTypes.GivenName));
        Assert.Equal("WelfareIDP", principal.FindFirst(VelletecClaimTypes.DomainId)!.Issuer);
    }

    [Fact]
    public async Task User_id_security_id_placeholder_and_empty_person_id_fall_back()
    {
        var principal = await Creator().CreateAsync(
            Token(("UserId", "@securityid"), ("UserIdWhenSecurityId", "sec-7"), ("PersonId", "")),
            new CreatePrincipalParameters(), "WelfareIDP");

        Assert.Equal("sec-7", principal.FindFirstValue(ClaimTypes.Name));
        Assert.Equal("sec-7", principal.FindFirstValue(ClaimTypes.Upn));
        // No provider claim, retriever or setting: the issuer is the authentication type.
        Assert.Equal("WelfareIDP", principal.Identity!.AuthenticationType);
    }

    [Fact]
    public async Task Claims_provider_claims_come_first_and_set_the_authentication_type()
    {
        var parameters = new CreatePrincipalParameters
        {
            AuthenticationType = "Cookies",
            ClaimsProvider = new FixedClaimsProvider(new Claim(ClaimTypes.AuthenticationMethod, "BankId")),
        };

        var principal = await Creator().CreateAsync(Token(("IdpMethod", "Password")), parameters, "WelfareIDP");

        Assert.Equal("BankId", principal.Identity!.AuthenticationType);
        Assert.Equal(["BankId", "Password"], principal.FindAll(ClaimTypes.AuthenticationMethod).Select(c => c.Value));
    }

    [Fact]
    public void Principal_provider_in_asp_net_core_gives_the_request_user_after_the_accessor()
    {
        var services = new ServiceCollection().AddPrincipalProviderInAspNetCore().BuildServiceProvider();
        var provider = services.GetRequiredService<IPrincipalProvider>();
        var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "anna")], "Cookies"));

        Assert.False(provider.TryGet(out _));

        services.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = user };
        Assert.True(provider.TryGet(out var current));
        Assert.Same(user, current);

        var stored = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "bertil")]));
        services.GetRequiredService<IPrincipalAccessor>().Principal = stored;
        Assert.True(provider.TryGet(out current));
        Assert.Same(stored, current);
    }

    private sealed class FixedClaimsProvider(params Claim[] claims) : IClaimsProvider
    {
        public Task<IEnumerable<Claim>> GetAsync(IIdentityToken identity, string issuer) => Task.FromResult<IEnumerable<Claim>>(claims);
    }
}
