using System.Security.Claims;
using Velletec.Security.Claims;

namespace BackEnd.Tests.Security;

public class ClaimsHelpersTests
{
    private static readonly Claim[] Claims =
    [
        new(ClaimTypes.Name, "anna", ClaimValueTypes.String, "WelfareIDP"),
        new(VelletecClaimTypes.PersonId, "191212121212", ClaimValueTypes.String, "WelfareIDP"),
        new(VelletecClaimTypes.Group, "Ward12", ClaimValueTypes.String, "ClaimsApi"),
    ];

    [Fact]
    public void Filters_keep_remove_and_combine()
    {
        Assert.Equal(["anna", "191212121212"], ClaimsFilter.BasicFilter.Filter(Claims).Select(c => c.Value));
        Assert.Equal(["Ward12"], ClaimsFilter.Remove(c => c.Issuer == "WelfareIDP").Filter(Claims).Select(c => c.Value));

        var and = ClaimsFilter.WelfareIdpFilter.And(ClaimsFilter.KeepClaimTypes(ClaimTypes.Name));
        Assert.Equal(["anna"], and.Filter(Claims).Select(c => c.Value));

        var or = ClaimsFilter.KeepClaimTypes(ClaimTypes.Name).Or(ClaimsFilter.KeepClaimIssuers("claimsapi"));
        Assert.Equal(["anna", "Ward12"], or.Filter(Claims).Select(c => c.Value));
        Assert.Empty(ClaimsFilter.AllFilter.Filter(Claims));
    }

    [Fact]
    public void Basic_filter_matches_the_claim_types_the_principal_creator_sets()
    {
        // The claim actions write http://schemas.zaltaria.net/... types; BasicFilter must keep them.
        var claim = new Claim("http://schemas.zaltaria.net/2013/03/identity/claims/domainid", "d1");
        Assert.Single(ClaimsFilter.BasicFilter.Filter([claim]));
    }

    [Fact]
    public void Comparer_compares_only_the_selected_fields_ignoring_case()
    {
        var a = new Claim("T", "Value", ClaimValueTypes.String, "IssuerA");
        var b = new Claim("t", "VALUE", ClaimValueTypes.String, "IssuerB");

        Assert.True(ClaimEqualityComparer.TypeAndValue.Equals(a, b));
        Assert.Equal(ClaimEqualityComparer.TypeAndValue.GetHashCode(a), ClaimEqualityComparer.TypeAndValue.GetHashCode(b));
        Assert.False(ClaimEqualityComparer.TypeAndValueAndValueTypeAndIssuer.Equals(a, b));
        Assert.False(ClaimEqualityComparer.AllFields.Equals(a, null!));
    }

    [Fact]
    public void Find_first_value_gives_the_default_when_missing_and_throws_on_null()
    {
        var principal = new ClaimsPrincipal(new ClaimsIdentity(Claims));

        Assert.Equal("anna", principal.FindFirstValue(ClaimTypes.Name, "x"));
        Assert.Equal("x", principal.FindFirstValue(ClaimTypes.Surname, "x"));
        Assert.True(((ClaimsIdentity)principal.Identity!).TryFindFirst(VelletecClaimTypes.Group, out var group));
        Assert.Equal("Ward12", group.Value);
        Assert.Throws<ArgumentNullException>(() => ((ClaimsPrincipal)null!).TryFindFirst(ClaimTypes.Name, out _));
    }
}
