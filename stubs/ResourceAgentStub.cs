// Stands in for the resource agent API (WE.Agent.Web), the service in front of TSS that hands out users,
// roles, claims and URLs per product (realm), the TSS configuration, and a file area. Base address: the meta
// key mak://Agent (Public.Address.Agent) -> {stubs}/resource-agent/. Serves, from data/resource-agent.json
// (products -> users, roles; configuration) and an in-memory file store:
//   GET tss/v1/products/{realm}/users/{id}/claims[?roles=]     the user's claims and those of its roles (only the named ones)
//   GET tss/v1/products/{realm}/users/{id}/profile-claims      the user's profile claims
//   GET tss/v1/products/{realm}/roles/claims?role=             the claims of a role
//   GET tss/v1/products/{realm}/functional-claims?roles=&urls= the claims of the roles' functions at those URLs
//   GET tss/v1/products/{realm}/role-urls?id=                  the URLs of a role
//   GET tss/v1/products/{realm}/urls/{url}/roles               the ids of the roles holding a URL
//   GET tss/v1/products/{realm}/users-by-roles?roles=&includeUsersWithAllRoles=[&offset&limit&modifiedAfter&modifiedBefore]
//   GET tss/v1/products/{realm}/users-by-ids?userIds=
//   GET tss/v1/products/{realm}/users/{id}                     the user (by id, SSN, HSA-id or network user id), 204 when unknown
//   GET tss/v1/products/{realm}/users/{userId}/anyurl?domain=&urlFilter=   whether one of the user's URLs matches ('*' wildcard)
//   GET tss/v1/configuration?realm=&Id=&Section=               [{key, value}]
//   POST/DELETE/GET api/v2/files?filePath=                     write (body), delete, read a file
//   GET api/v2/files?fileNamePatterns=&subDirectories=         list files ('*'/'?' patterns on the name; sub directories recursive)
// Every call needs a bearer JWT for the audience WE.Agent.Web (401), the X-API-Domain header and a User-Agent (400).
// An unknown realm is 404. Ids compare case-insensitively.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Stubs;

public static class ResourceAgentStub
{
    private const string Audience = "WE.Agent.Web";

    public static void Map(WebApplication app, StubData data)
    {
        var agent = data.Read<AgentData>("resource-agent.json");
        var files = new ConcurrentDictionary<string, StoredFile>(StringComparer.OrdinalIgnoreCase);

        var g = app.MapGroup("/resource-agent");
        g.AddEndpointFilter(async (context, next) =>
        {
            var request = context.HttpContext.Request;
            if (!Bearer.IsFor(request, Audience)) return Results.Unauthorized();
            if (string.IsNullOrEmpty(request.Headers["X-API-Domain"])) return Results.BadRequest("The X-API-Domain header is missing.");
            if (string.IsNullOrEmpty(request.Headers.UserAgent)) return Results.BadRequest("The User-Agent header is missing.");
            return await next(context);
        });

        var p = g.MapGroup("tss/v1/products/{realm}");

        p.MapGet("users/{id}/claims", (string realm, string id, HttpRequest request) =>
            WithUser(agent, realm, id, (product, user) =>
            {
                var only = request.Query["roles"].Where(r => !string.IsNullOrEmpty(r)).ToList();
                var roles = product.RolesOf(user).Where(r => only.Count == 0 || only.Contains(r.Id, StringComparer.OrdinalIgnoreCase));
                return Results.Json(user.Claims.Concat(roles.SelectMany(r => r.Claims)));
            }));

        p.MapGet("users/{id}/profile-claims", (string realm, string id) =>
            WithUser(agent, realm, id, (_, user) => Results.Json(user.ProfileClaims)));

        p.MapGet("roles/claims", (string realm, string? role) =>
            WithProduct(agent, realm, product => Results.Json(product.FindRole(role)?.Claims ?? [])));

        p.MapGet("functional-claims", (string realm, HttpRequest request) =>
            WithProduct(agent, realm, product =>
            {
                var roles = request.Query["roles"].ToList();
                var urls = request.Query["urls"].ToList();
                var claims = product.Roles
                    .Where(r => roles.Contains(r.Id, StringComparer.OrdinalIgnoreCase))
                    .SelectMany(r => r.Functions)
                    .Where(f => urls.Contains(f.Url, StringComparer.OrdinalIgnoreCase))
                    .SelectMany(f => f.Claims);
                return Results.Json(claims);
            }));

        p.MapGet("role-urls", (string realm, string? id) =>
            WithProduct(agent, realm, product => Results.Json(product.FindRole(id)?.Urls ?? [])));

        p.MapGet("urls/{url}/roles", (string realm, string url) =>
            WithProduct(agent, realm, product =>
            {
                url = Uri.UnescapeDataString(url);
                return Results.Json(product.Roles.Where(r => r.Urls.Contains(url, StringComparer.OrdinalIgnoreCase)).Select(r => r.Id));
            }));

        p.MapGet("users-by-roles", (string realm, HttpRequest request, bool includeUsersWithAllRoles, int? offset, int? limit,
            DateTimeOffset? modifiedAfter, DateTimeOffset? modifiedBefore) =>
            WithProduct(agent, realm, product =>
            {
                var roles = request.Query["roles"].Where(r => !string.IsNullOrEmpty(r)).Select(r => r!).ToList();
                var users = product.Users
                    .Where(u => roles.Count == 0 || (includeUsersWithAllRoles
                        ? roles.All(r => u.Roles.Contains(r, StringComparer.OrdinalIgnoreCase))
                        : roles.Any(r => u.Roles.Contains(r, StringComparer.OrdinalIgnoreCase))))
                    .Where(u => modifiedAfter is null || u.Modified > modifiedAfter)
                    .Where(u => modifiedBefore is null || u.Modified < modifiedBefore)
                    .OrderBy(u => u.Id, StringComparer.OrdinalIgnoreCase)
                    .Skip(offset ?? 0)
                    .Take(limit ?? int.MaxValue);
                return Results.Json(users.Select(UserDto));
            }));

        p.MapGet("users-by-ids", (string realm, HttpRequest request) =>
            WithProduct(agent, realm, product =>
            {
                var ids = request.Query["userIds"].ToList();
                return Results.Json(product.Users.Where(u => ids.Contains(u.Id, StringComparer.OrdinalIgnoreCase)).Select(UserDto));
            }));

        p.MapGet("users/{id}", (string realm, string id) =>
            WithProduct(agent, realm, product => product.FindUser(Uri.UnescapeDataString(id)) is { } user
                ? Results.Json(UserDto(user))
                : Results.NoContent()));

        p.MapGet("users/{userId}/anyurl", (string realm, string userId, string? urlFilter) =>
            WithProduct(agent, realm, product =>
            {
                var user = product.FindUser(Uri.UnescapeDataString(userId));
                var filter = Pattern(urlFilter ?? string.Empty, "*", ".*");
                return Results.Json(user != null && product.RolesOf(user).SelectMany(r => r.Urls).Any(filter.IsMatch));
            }));

        g.MapGet("tss/v1/configuration", (HttpRequest request) =>
        {
            string? realm = request.Query["realm"], id = request.Query["Id"], section = request.Query["Section"];
            var items = agent.Configuration.Where(c =>
                string.Equals(c.Realm, realm, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(c.Section, section, StringComparison.OrdinalIgnoreCase));
            return Results.Json(items.Select(c => new { key = c.Key, value = c.Value }));
        });

        g.MapPost("api/v2/files", async (string? filePath, HttpRequest request) =>
        {
            if (string.IsNullOrEmpty(filePath)) return Results.BadRequest("The filePath is missing.");
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            var now = DateTime.UtcNow;
            files.AddOrUpdate(NormalizePath(filePath),
                _ => new StoredFile(buffer.ToArray(), now, now),
                (_, old) => old with { Content = buffer.ToArray(), LastWriteTimeUtc = now });
            return Results.Ok();
        });

        g.MapDelete("api/v2/files", (string? filePath) =>
            filePath != null && files.TryRemove(NormalizePath(filePath), out _) ? Results.Ok() : Results.NotFound());

        g.MapGet("api/v2/files", (string? filePath, HttpRequest request) =>
        {
            if (filePath != null)
            {
                return files.TryGetValue(NormalizePath(filePath), out var file)
                    ? Results.Bytes(file.Content, "application/octet-stream")
                    : Results.NotFound();
            }

            var patterns = request.Query["fileNamePatterns"].Where(x => !string.IsNullOrEmpty(x))
                .Select(x => Pattern(x!, "*", ".*", "?", ".")).ToList();
            var directories = request.Query["subDirectories"].Where(x => !string.IsNullOrEmpty(x))
                .Select(x => NormalizePath(x!) + "/").ToList();
            var list = files
                .Where(f => patterns.Count == 0 || patterns.Any(r => r.IsMatch(Path.GetFileName(f.Key))))
                .Where(f => directories.Count == 0 || directories.Any(d => f.Key.StartsWith(d, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(f => f.Key, StringComparer.OrdinalIgnoreCase)
                .Select(f => new
                {
                    relativeFilePath = f.Key,
                    name = Path.GetFileNameWithoutExtension(f.Key),
                    extension = Path.GetExtension(f.Key),
                    length = (long)f.Value.Content.Length,
                    creationTime = f.Value.CreationTime,
                    lastWriteTimeUtc = f.Value.LastWriteTimeUtc,
                });
            return Results.Json(list);
        });
    }

    private static IResult WithProduct(AgentData agent, string realm, Func<Product, IResult> answer) =>
        agent.Products.TryGetValue(realm, out var product) ? answer(product) : Results.NotFound($"Unknown product '{realm}'.");

    /// <summary>An unknown user has no claims: 200 with [].</summary>
    private static IResult WithUser(AgentData agent, string realm, string id, Func<Product, AgentUser, IResult> answer) =>
        WithProduct(agent, realm, product => product.FindUser(Uri.UnescapeDataString(id)) is { } user ? answer(product, user) : Results.Json(Array.Empty<object>()));

    private static object UserDto(AgentUser u) => new
    {
        id = u.Id,
        name = u.Name,
        description = u.Description,
        validFrom = u.ValidFrom,
        validTo = u.ValidTo,
        disabled = u.Disabled,
        hsaId = u.HsaId,
        networkUserId = u.NetworkUserId,
        ssn = u.Ssn,
        vrkId = u.VrkId,
        tssLogonType = u.TssLogonType,
        password = u.Password,
    };

    /// <summary>Relative, with '/' separators: "\a\b.txt" and "a/b.txt" are one file.</summary>
    private static string NormalizePath(string path) => path.Replace('\\', '/').Trim('/');

    /// <summary>A wildcard pattern (pairs of wildcard and regex), everything else literal, case-insensitive.</summary>
    private static Regex Pattern(string pattern, params string[] wildcards)
    {
        var regex = Regex.Escape(pattern);
        for (var i = 0; i < wildcards.Length; i += 2)
        {
            regex = regex.Replace(Regex.Escape(wildcards[i]), wildcards[i + 1]);
        }
        return new Regex("^" + regex + "$", RegexOptions.IgnoreCase);
    }

    private sealed record StoredFile(byte[] Content, DateTime CreationTime, DateTime LastWriteTimeUtc);

    private sealed class AgentData
    {
        public Dictionary<string, Product> Products { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public List<ConfigurationEntry> Configuration { get; set; } = [];
    }

    private sealed class Product
    {
        public List<AgentUser> Users { get; set; } = [];
        public List<AgentRole> Roles { get; set; } = [];

        /// <summary>By user id, SSN (digits compared), HSA-id or network user id.</summary>
        public AgentUser? FindUser(string identity)
        {
            var digits = new string(identity.Where(char.IsDigit).ToArray());
            return Users.FirstOrDefault(u =>
                string.Equals(u.Id, identity, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(u.HsaId, identity, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(u.NetworkUserId, identity, StringComparison.OrdinalIgnoreCase) ||
                (u.Ssn != null && digits.Length >= 10 && digits == new string(u.Ssn.Where(char.IsDigit).ToArray())));
        }

        public AgentRole? FindRole(string? id) => Roles.FirstOrDefault(r => string.Equals(r.Id, id, StringComparison.OrdinalIgnoreCase));

        public IEnumerable<AgentRole> RolesOf(AgentUser user) => Roles.Where(r => user.Roles.Contains(r.Id, StringComparer.OrdinalIgnoreCase));
    }

    private sealed class AgentUser
    {
        public string Id { get; set; } = string.Empty;
        public string? Name { get; set; }
        public string? Description { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public bool Disabled { get; set; }
        public string? HsaId { get; set; }
        public string? NetworkUserId { get; set; }
        public string? Ssn { get; set; }
        public string? VrkId { get; set; }
        /// <summary>Numbers as the client's enum has them: 0 Certificate, 1 External, 2 Idp, 3 Token, 4 Tss.</summary>
        public List<int> TssLogonType { get; set; } = [];
        public string? Password { get; set; }
        public DateTimeOffset Modified { get; set; }
        public List<string> Roles { get; set; } = [];
        public List<Claim> Claims { get; set; } = [];
        public List<Claim> ProfileClaims { get; set; } = [];
    }

    private sealed class AgentRole
    {
        public string Id { get; set; } = string.Empty;
        public List<Claim> Claims { get; set; } = [];
        public List<string> Urls { get; set; } = [];
        public List<Function> Functions { get; set; } = [];
    }

    private sealed class Function
    {
        public string Url { get; set; } = string.Empty;
        public List<Claim> Claims { get; set; } = [];
    }

    /// <summary>As the client's ResourceAgentClaimDto reads it.</summary>
    private sealed class Claim
    {
        public string ClaimType { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    private sealed class ConfigurationEntry
    {
        public string Realm { get; set; } = string.Empty;
        public string Id { get; set; } = string.Empty;
        public string Section { get; set; } = string.Empty;
        public string Key { get; set; } = string.Empty;
        public string? Value { get; set; }
    }
}
