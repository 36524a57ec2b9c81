// Stands in for the claims APIs (the application claims API that ApiClaimsProvider reads, and the EC
// Common API, meta key Public.Address.we_ec_common_api): GET api/v1/claims answers, from
// data/claims-api.json, the claims of the user that the bearer JWT names (its tss user id or person id
// claim). An "authorizationcontext" header with a role keeps only the claims without a role or for
// that role. No bearer JWT: 401; a user the data does not know: [].
using System.Text.Json;
using System.Web;

namespace Stubs;

public static class ClaimsApiStub
{
    // The claim names a backend token may carry the user under (short outbound names and long ones).
    private static readonly string[] UserClaimTypes =
    [
        "tss_user_id", "http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid",
        "person_id", "http://schemas.zaltaria.net/2013/03/identity/claims/personid", "sub",
    ];

    public static void Map(WebApplication app, StubData data)
    {
        var users = data.Read<ClaimsData>("claims-api.json").Users;
        var g = app.MapGroup("/claims-api");

        g.MapGet("api/v1/claims", (HttpRequest request) =>
        {
            var payload = Bearer.Payload(request);
            if (payload is null) return Results.Unauthorized();

            var names = UserClaimTypes
                .Select(t => payload.Value.TryGetProperty(t, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null)
                .Where(v => !string.IsNullOrEmpty(v))
                .ToList();
            var user = users.FirstOrDefault(u => names.Any(n =>
                string.Equals(n, u.UserId, StringComparison.OrdinalIgnoreCase) || Digits(n) == u.PersonId));
            if (user == null) return Results.Json(Array.Empty<object>());

            var role = RoleOf(request.Headers["authorizationcontext"].ToString());
            var claims = user.Claims
                .Where(c => c.Role == null || role == null || string.Equals(c.Role, role, StringComparison.OrdinalIgnoreCase))
                .Select(c => new
                {
                    type = c.Type,
                    value = c.Value,
                    valueType = "http://www.w3.org/2001/XMLSchema#string",
                    issuer = c.Issuer ?? "ClaimsApi",
                    originalIssuer = c.Issuer ?? "ClaimsApi",
                });
            return Results.Json(claims);
        });
    }

    private static string Digits(string? s) => new((s ?? string.Empty).Where(char.IsDigit).ToArray());

    /// <summary>The header holds the URL-encoded JSON of the authorization context, e.g. {"role":"HCW.Nurse"}.</summary>
    private static string? RoleOf(string header)
    {
        if (string.IsNullOrWhiteSpace(header)) return null;
        try
        {
            var context = JsonSerializer.Deserialize<Dictionary<string, string>>(HttpUtility.UrlDecode(header));
            return context?.FirstOrDefault(e => string.Equals(e.Key, "role", StringComparison.OrdinalIgnoreCase)).Value;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private sealed class ClaimsData
    {
        public List<ClaimsUser> Users { get; set; } = [];
    }

    private sealed class ClaimsUser
    {
        public string? UserId { get; set; }
        public string? PersonId { get; set; }
        public List<StubClaim> Claims { get; set; } = [];
    }

    private sealed record StubClaim(string Type, string Value, string? Role, string? Issuer);
}
