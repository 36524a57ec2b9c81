// Stands in for the OpenID Connect provider (IdentityWeb, meta key Public.Address.IdentityWeb_Public ->
// {stubs-https}/oidc; HTTPS, as the client requires), a plain sign-in service for the test users of
// data/oidc.json. Under /oidc: .well-known/openid-configuration (+ /jwks, a key made at start),
// connect/authorize (code flow; PKCE S256 when the client asks for it; signs in the user named by
// login_hint, else the first one, in the tenant of acr_values "tenant:<domain>"), connect/token
// (authorization_code with PKCE, refresh_token (rotated, refused with invalid_grant when unknown, used or
// expired), client_credentials), connect/userinfo (bearer) and connect/register (bearer with scope
// ClientRegistrationApi; registers a client or updates it by client_id). Tokens are RS256 JWTs. Codes,
// refresh tokens and registered clients live in memory. A registered client may use any redirect_uri on
// 127.0.0.1 or localhost (the stand-in's only shortcut).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace Stubs;

public static class OidcStub
{
    private const string RegistrationScope = "ClientRegistrationApi";

    public static void Map(WebApplication app, StubData data)
    {
        var oidc = data.Read<OidcData>("oidc.json");
        var clients = new ConcurrentDictionary<string, OidcClient>(oidc.Clients.ToDictionary(c => c.ClientId), StringComparer.Ordinal);
        var codes = new ConcurrentDictionary<string, Grant>(StringComparer.Ordinal);
        var refreshTokens = new ConcurrentDictionary<string, Grant>(StringComparer.Ordinal);
        // The signing key exists only in memory and is made anew at every start, so tokens signed
        // before a restart no longer verify, and codes, refresh tokens and registered clients are
        // lost with these dictionaries.
        var rsa = RSA.Create(2048);
        var keyId = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
        var g = app.MapGroup("/oidc");

        string Issuer(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}/oidc";

        string Jwt(JsonObject payload, string type = "JWT")
        {
            var header = new JsonObject { ["alg"] = "RS256", ["kid"] = keyId, ["typ"] = type };
            var signingInput = B64(Encoding.UTF8.GetBytes(header.ToJsonString())) + "." + B64(Encoding.UTF8.GetBytes(payload.ToJsonString()));
            var signature = rsa.SignData(Encoding.ASCII.GetBytes(signingInput), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return signingInput + "." + B64(signature);
        }

        // The payload of a bearer access token this provider signed and that has not expired, else null.
        JsonObject? Bearer(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            var parts = header["Bearer ".Length..].Trim().Split('.');
            if (parts.Length != 3) return null;
            try
            {
                if (!rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromB64(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return null;
                var payload = JsonNode.Parse(FromB64(parts[1]))?.AsObject();
                return payload?["exp"]?.GetValue<long>() > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? payload : null;
            }
            catch (Exception e) when (e is FormatException or JsonException or InvalidOperationException)
            {
                return null;
            }
        }

        // Client authentication: client_secret_basic or client_secret_post.
        OidcClient? Authenticate(HttpRequest request, IFormCollection form)
        {
            string? id = form["client_id"], secret = form["client_secret"];
            var header = request.Headers.Authorization.ToString();
            if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..].Trim())).Split(':', 2);
                if (pair.Length == 2) (id, secret) = (Uri.UnescapeDataString(pair[0]), Uri.UnescapeDataString(pair[1]));
            }
            return id != null && clients.TryGetValue(id, out var client) && client.Secret == secret ? client : null;
        }

        IResult Tokens(HttpRequest request, OidcClient client, Grant grant, bool withIdToken)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var user = grant.Subject == null ? null : oidc.Users.FirstOrDefault(u => u.Subject == grant.Subject);
            var lifetime = user?.AccessTokenLifetimeSeconds ?? oidc.AccessTokenLifetimeSeconds;
            var access = new JsonObject
            {
                ["iss"] = Issuer(request), ["aud"] = "IdentityWeb", ["client_id"] = client.ClientId, ["scope"] = grant.Scope,
                ["iat"] = now, ["nbf"] = now, ["exp"] = now + lifetime, ["jti"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
            };
            if (user != null)
            {
                access["sub"] = user.Subject;
                foreach (var (type, value) in grant.Claims) access[type] = value;
            }
            var accessToken = Jwt(access, "at+jwt");
            var response = new JsonObject { ["access_token"] = accessToken, ["token_type"] = "Bearer", ["expires_in"] = lifetime, ["scope"] = grant.Scope };

            if (user != null && grant.Scope.Split(' ').Contains("offline_access"))
            {
                var refreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                refreshTokens[refreshToken] = grant with { ExpiresAt = now + (user.RefreshTokenLifetimeSeconds ?? oidc.RefreshTokenLifetimeSeconds) };
                response["refresh_token"] = refreshToken;
            }
            if (user != null && withIdToken)
            {
                var hash = SHA256.HashData(Encoding.ASCII.GetBytes(accessToken));
                var id = new JsonObject
                {
                    ["iss"] = Issuer(request), ["aud"] = client.ClientId, ["sub"] = user.Subject, ["iat"] = now, ["nbf"] = now,
                    ["exp"] = now + 300, ["auth_time"] = grant.AuthTime, ["at_hash"] = B64(hash[..16]), ["name"] = user.Profile.GetValueOrDefault("name"),
                };
                if (grant.Nonce != null) id["nonce"] = grant.Nonce;
                response["id_token"] = Jwt(id);
            }
            return Results.Json(response);
        }

        g.MapGet(".well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = Issuer(request);
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = issuer + "/connect/authorize",
                ["token_endpoint"] = issuer + "/connect/token",
                ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                ["registration_endpoint"] = issuer + "/connect/register",
                ["jwks_uri"] = issuer + "/.well-known/openid-configuration/jwks",
                ["scopes_supported"] = new[] { "openid", "profile", "offline_access", "basic.profile", RegistrationScope, "IpServiceApi" },
                ["response_types_supported"] = new[] { "code" },
                ["response_modes_supported"] = new[] { "query" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token", "client_credentials" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
                ["token_endpoint_auth_methods_supported"] = new[] { "client_secret_basic", "client_secret_post" },
            });
        });

        g.MapGet(".well-known/openid-configuration/jwks", () =>
        {
            var key = rsa.ExportParameters(false);
            return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = keyId, n = B64(key.Modulus!), e = B64(key.Exponent!) } } });
        });

        g.MapGet("connect/authorize", (HttpRequest request) =>
        {
            var q = request.Query;
            string clientId = q["client_id"].ToString(), redirectUri = q["redirect_uri"].ToString();
            if (!clients.TryGetValue(clientId, out var client)) return Results.BadRequest("unknown client_id");
            if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out var redirect) || !redirect.IsLoopback) return Results.BadRequest("redirect_uri must be an absolute loopback address");

            IResult Error(string error) => Results.Redirect(QueryHelpers.AddQueryString(redirectUri,
                new Dictionary<string, string?> { ["error"] = error, ["state"] = q["state"].ToString() }));

            if (q["response_type"] != "code") return Error("unsupported_response_type");
            // Only S256 is implemented: when a client without RequirePkce sends a code_challenge,
            // its code_challenge_method is not read, and the token endpoint always compares the
            // challenge with the Base64url SHA-256 of the verifier, so a plain challenge as
            // defined in RFC 7636 does not match.
            if (client.RequirePkce && (string.IsNullOrEmpty(q["code_challenge"]) || q["code_challenge_method"] != "S256")) return Error("invalid_request");
            var scope = q["scope"].ToString();
            if (!scope.Split(' ').Contains("openid")) return Error("invalid_scope");

            var hint = q["login_hint"].ToString();
            // There is no sign-in page: a login_hint is compared ordinally with each Subject, and
            // one that matches none sends the error access_denied to the redirect_uri instead of
            // asking the user to sign in.
            var user = string.IsNullOrEmpty(hint) ? oidc.Users.FirstOrDefault() : oidc.Users.FirstOrDefault(u => u.Subject == hint);
            if (user == null) return Error("access_denied");

            // acr_values "tenant:<domain> Actor:<actor> ...": the tenant picks the domain of the sign-in.
            var acr = q["acr_values"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(v => v.Split(':', 2)).Where(p => p.Length == 2).GroupBy(p => p[0]).ToDictionary(p => p.Key, p => p.First()[1]);
            var claims = new Dictionary<string, string>(user.Claims)
            {
                [IdentityKey] = Guid.NewGuid().ToString("N"),
                [IpSessionId] = Guid.NewGuid().ToString("N"),
            };
            if (acr.TryGetValue("tenant", out var tenant) && !string.IsNullOrEmpty(tenant)) claims[DomainId] = tenant;

            var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            codes[code] = new Grant(client.ClientId, user.Subject, scope, claims, DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                q["nonce"].ToString() is { Length: > 0 } nonce ? nonce : null, redirectUri, q["code_challenge"].ToString(), DateTimeOffset.UtcNow.AddMinutes(5).ToUnixTimeSeconds());
            return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, new Dictionary<string, string?> { ["code"] = code, ["state"] = q["state"].ToString() }));
        });

        g.MapPost("connect/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var client = Authenticate(request, form);
            if (client == null) return Results.Json(new { error = "invalid_client" }, statusCode: 401);
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                    if (!codes.TryRemove(form["code"].ToString(), out var grant) || grant.ClientId != client.ClientId || grant.ExpiresAt < now
                        || grant.RedirectUri != form["redirect_uri"].ToString()
                        || (!string.IsNullOrEmpty(grant.CodeChallenge) && grant.CodeChallenge != B64(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())))))
                    {
                        return InvalidGrant();
                    }
                    return Tokens(request, client, grant, withIdToken: true);

                case "refresh_token":
                    // Rotated: a refresh token is good once, for the client it was issued to, until it expires.
                    if (!refreshTokens.TryRemove(form["refresh_token"].ToString(), out var refresh) || refresh.ClientId != client.ClientId || refresh.ExpiresAt <= now)
                    {
                        return InvalidGrant();
                    }
                    return Tokens(request, client, refresh, withIdToken: false);

                case "client_credentials":
                    var requested = form["scope"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (requested.Any(s => !client.Scopes.Contains(s))) return Results.Json(new { error = "invalid_scope" }, statusCode: 400);
                    var scope = string.Join(' ', requested.Length > 0 ? requested : client.Scopes.ToArray());
                    return Tokens(request, client, new Grant(client.ClientId, null, scope, [], now, null, null, null, 0), withIdToken: false);

                default:
                    return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
            }
        });

        g.MapMethods("connect/userinfo", ["GET", "POST"], (HttpRequest request) =>
        {
            var token = Bearer(request);
            // Any unexpired token signed here is accepted, and the whole Profile is returned
            // whatever the token's scope, whereas OpenID Connect ties profile claims to the
            // requested scopes; a client_credentials token has no sub and so gets 401.
            var user = oidc.Users.FirstOrDefault(u => u.Subject == token?["sub"]?.GetValue<string>());
            if (user == null) return Results.Unauthorized();
            var info = new Dictionary<string, string>(user.Profile) { ["sub"] = user.Subject };
            // The session's own values, under the short names the client maps.
            foreach (var (type, name) in new[] { (IdentityKey, "id_key"), (IpSessionId, "idp_sid"), (DomainId, "domain_id") })
            {
                if (token?[type]?.GetValue<string>() is { } value) info[name] = value;
            }
            return Results.Json(info);
        });

        g.MapPost("connect/register", async (HttpRequest request) =>
        {
            var token = Bearer(request);
            // Unlike RFC 7591, where the server issues client_id, the caller names both client_id
            // and client_secret, and a known client_id is overwritten; of the metadata only scope
            // and require_pkce are kept, so redirect_uris and grant_types are ignored and the
            // authorize endpoint's loopback rule applies instead.
            if (token?["scope"]?.GetValue<string>().Split(' ').Contains(RegistrationScope) != true) return Results.Unauthorized();
            var model = await JsonSerializer.DeserializeAsync<JsonObject>(request.Body);
            var clientId = model?["client_id"]?.GetValue<string>();
            var secret = model?["client_secret"]?.GetValue<string>();
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(secret)) return Results.Json(new { error = "invalid_client_metadata" }, statusCode: 400);

            var client = new OidcClient
            {
                ClientId = clientId,
                Secret = secret,
                Scopes = (model?["scope"]?.GetValue<string>() ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList(),
                RequirePkce = model?["require_pkce"]?.GetValue<bool>() ?? false,
            };
            clients[clientId] = client;
            return Results.Json(new { client_id = clientId, client_name = model?["client_name"]?.GetValue<string>(), scope = string.Join(' ', client.Scopes) }, statusCode: 201);
        });
    }

    private const string IdentityKey = "http://schemas.zaltaria.net/2013/03/identity/claims/identitykey";
    private const string IpSessionId = "http://schemas.zaltaria.net/2013/03/identity/claims/ipsessionid";
    private const string DomainId = "http://schemas.zaltaria.net/2013/03/identity/claims/domainid";

    private static IResult InvalidGrant() => Results.Json(new { error = "invalid_grant" }, statusCode: 400);

    private static string B64(byte[] bytes) => WebEncoders.Base64UrlEncode(bytes);

    private static byte[] FromB64(string text) => WebEncoders.Base64UrlDecode(text);

    /// <summary>What a code or refresh token stands for: client, user (null for client credentials), scope and the session's claims.</summary>
    private sealed record Grant(string ClientId, string? Subject, string Scope, Dictionary<string, string> Claims, long AuthTime,
        string? Nonce, string? RedirectUri, string? CodeChallenge, long ExpiresAt);

    private sealed class OidcData
    {
        public int AccessTokenLifetimeSeconds { get; set; } = 3600;
        public int RefreshTokenLifetimeSeconds { get; set; } = 28800;
        public List<OidcClient> Clients { get; set; } = [];
        public List<OidcUser> Users { get; set; } = [];
    }

    private sealed class OidcClient
    {
        public string ClientId { get; set; } = string.Empty;
        public string Secret { get; set; } = string.Empty;
        public List<string> Scopes { get; set; } = [];
        public bool RequirePkce { get; set; }
    }

    private sealed class OidcUser
    {
        public string Subject { get; set; } = string.Empty;
        public int? AccessTokenLifetimeSeconds { get; set; }
        public int? RefreshTokenLifetimeSeconds { get; set; }
        /// <summary>The claims of the access token (claim type URIs).</summary>
        public Dictionary<string, string> Claims { get; set; } = [];
        /// <summary>The userinfo answer (short names).</summary>
        public Dictionary<string, string> Profile { get; set; } = [];
    }
}
