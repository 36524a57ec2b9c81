// Stands in for the identity provider (IdP): its REST service (meta key Common.Web.IDP.IdentityProviderUri,
// {stubs}/idp/REST/V1/) and its sign-in portal (meta key Public.Address.idpweb_{runtime context}, {stubs}/idp/).
// REST, every call a POST answered with plain-text Key=Value lines, under REST/V1/IdentityProvider.aspx/:
// ResolveArtifact/{artifact} (IdentityKey=, Property_<Name>=, Role_<n>=; 404 Status=/Message= when unknown;
// an artifact is good once), CreateArtifact/{identityKey}/{count} (Artifact_<n>=), CreateIdentity (body of
// Property_<Key>=<Value> lines; Status=0, IdentityKey=), ExistsIdentity/{key} (200, or 404 Status=3),
// RemoveIdentity/{key}, ReCreateIdentity (IP service: body IdentityKey= and Property_ lines, bearer token).
// Portal: Start.aspx signs in a test user of data/idp-users.json (?user=, else the first), as a new identity
// with an artifact for it, and redirects to idpTarget?artifact=&state=; Logout.aspx redirects to idpTarget.
// Identities and artifacts live in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;

namespace Stubs;

public static class IdpStub
{
    private const string Rest = "REST/V1/IdentityProvider.aspx/";

    public static void Map(WebApplication app, StubData data)
    {
        var users = data.Read<IdpData>("idp-users.json").Users;
        var identities = new ConcurrentDictionary<string, Identity>(StringComparer.OrdinalIgnoreCase);
        var artifacts = new ConcurrentDictionary<string, string>(StringComparer.Ordinal);
        var g = app.MapGroup("/idp");

        string NewArtifact(string identityKey)
        {
            var artifact = Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
            artifacts[artifact] = identityKey;
            return artifact;
        }

        g.MapPost(Rest + "ResolveArtifact/{artifact}", (string artifact) =>
        {
            if (!artifacts.TryRemove(artifact, out var identityKey) || !identities.TryGetValue(identityKey, out var identity))
            {
                return Text("Status=2\r\nMessage=The artifact is unknown or has already been used.\r\n", 404);
            }

            var body = new StringBuilder().Append("IdentityKey=").Append(identityKey).Append("\r\n");
            foreach (var (key, value) in identity.Properties) body.Append("Property_").Append(key).Append('=').Append(value).Append("\r\n");
            for (var i = 0; i < identity.Roles.Count; i++) body.Append("Role_").Append(i + 1).Append('=').Append(identity.Roles[i]).Append("\r\n");
            return Text(body.ToString());
        });

        g.MapPost(Rest + "CreateArtifact/{identityKey}/{count:int}", (string identityKey, int count) =>
        {
            if (count < 1) return Text("Status=1\r\nMessage=The number of artifacts must be at least one.\r\n", 400);
            if (!identities.ContainsKey(identityKey)) return Text("Status=3\r\nMessage=The identity does not exist.\r\n", 400);

            var body = new StringBuilder();
            for (var i = 1; i <= count; i++) body.Append("Artifact_").Append(i).Append('=').Append(NewArtifact(identityKey)).Append("\r\n");
            return Text(body.ToString());
        });

        g.MapPost(Rest + "CreateIdentity", async (HttpRequest request) =>
        {
            var (_, properties) = await ReadLinesAsync(request);
            if (properties.Count == 0) return Text("Status=1\r\nMessage=An identity needs at least one property.\r\n", 400);
            var domain = request.Query["domain"].ToString();
            if (!string.IsNullOrEmpty(domain) && domain != "*") properties.TryAdd("Domain", domain);

            var identityKey = Guid.NewGuid().ToString("N");
            identities[identityKey] = new Identity(properties, []);
            return Text($"Status=0\r\nIdentityKey={identityKey}\r\n");
        });

        // The IP service's session call: (re)stores an identity under the key it names; needs a bearer token.
        g.MapPost(Rest + "ReCreateIdentity", async (HttpRequest request) =>
        {
            if (!request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return Results.Unauthorized();
            var (identityKey, properties) = await ReadLinesAsync(request);
            if (string.IsNullOrEmpty(identityKey)) return Text("Status=1\r\nMessage=The IdentityKey line is missing.\r\n", 400);
            var domain = request.Query["domain"].ToString();
            if (!string.IsNullOrEmpty(domain) && domain != "*") properties.TryAdd("Domain", domain);

            identities[identityKey] = new Identity(properties, []);
            return Text($"Status=0\r\nIdentityKey={identityKey}\r\n");
        });

        g.MapPost(Rest + "ExistsIdentity/{identityKey}", (string identityKey) =>
            identities.ContainsKey(identityKey) ? Text("Status=0\r\n") : Text("Status=3\r\nMessage=The identity does not exist.\r\n", 404));

        g.MapPost(Rest + "RemoveIdentity/{identityKey}", (string identityKey) =>
        {
            identities.TryRemove(identityKey, out _);
            foreach (var pair in artifacts.Where(a => a.Value == identityKey).ToList()) artifacts.TryRemove(pair.Key, out _);
            return Text("Status=0\r\n");
        });

        g.MapGet("Start.aspx", (HttpRequest request) =>
        {
            var target = request.Query["idpTarget"].ToString();
            if (!Uri.TryCreate(target, UriKind.Absolute, out _)) return Results.BadRequest("idpTarget (the absolute address to return to) is missing.");

            var userName = request.Query["user"].ToString();
            var user = string.IsNullOrEmpty(userName)
                ? users.FirstOrDefault()
                : users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
            if (user == null) return Results.NotFound($"No test user '{userName}' in idp-users.json.");

            // The sign-in's own choices (domain, actor, method) go onto the new identity.
            var properties = new Dictionary<string, string>(user.Properties, StringComparer.OrdinalIgnoreCase);
            foreach (var (parameter, property) in new[] { ("domain", "Domain"), ("idpmethod", "IdpMethod"), ("federationprofile", "FederationProfile") })
            {
                var value = request.Query[parameter].ToString();
                if (!string.IsNullOrEmpty(value)) properties[property] = value;
            }
            properties["IpSessionId"] = Guid.NewGuid().ToString("N");

            var identityKey = Guid.NewGuid().ToString("N");
            identities[identityKey] = new Identity(properties, user.Roles);
            var query = new Dictionary<string, string?> { ["artifact"] = NewArtifact(identityKey) };
            if (request.Query.ContainsKey("state")) query["state"] = request.Query["state"].ToString();
            return Results.Redirect(QueryHelpers.AddQueryString(target, query));
        });

        g.MapGet("Logout.aspx", (HttpRequest request) =>
        {
            var target = request.Query["idpTarget"].ToString();
            return Uri.TryCreate(target, UriKind.Absolute, out _)
                ? Results.Redirect(target)
                : Results.Text("Signed out.");
        });
    }

    /// <summary>Reads a body of IdentityKey= and Property_Name=Value lines.</summary>
    private static async Task<(string? IdentityKey, Dictionary<string, string> Properties)> ReadLinesAsync(HttpRequest request)
    {
        string? identityKey = null;
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        using var reader = new StreamReader(request.Body);
        foreach (var line in (await reader.ReadToEndAsync()).Split('\n'))
        {
            var trimmed = line.TrimEnd('\r');
            var at = trimmed.IndexOf('=');
            if (at < 0) continue;
            if (trimmed.StartsWith("Property_", StringComparison.Ordinal)) properties[trimmed["Property_".Length..at]] = trimmed[(at + 1)..];
            else if (trimmed[..at].Equals("IdentityKey", StringComparison.OrdinalIgnoreCase)) identityKey = trimmed[(at + 1)..];
        }

        return (identityKey, properties);
    }

    private static IResult Text(string body, int statusCode = 200) => Results.Text(body, "text/plain", Encoding.UTF8, statusCode);

    private sealed record Identity(Dictionary<string, string> Properties, List<string> Roles);

    private sealed class IdpData
    {
        public List<IdpUser> Users { get; set; } = [];
    }

    private sealed class IdpUser
    {
        public string UserName { get; set; } = "";
        public Dictionary<string, string> Properties { get; set; } = [];
        public List<string> Roles { get; set; } = [];
    }
}
