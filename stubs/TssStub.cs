// Stands in for the TSS service (WE.Platform.TSS.Service), the security service that holds users,
// roles, groups, URLs and functions. Base address: the meta key Public.Address.we_tss_service
// (IConfiguration "Public:Address:we_tss_service") -> {stubs}/tss/. Serves, from data/tss.json:
//   GET  api/v1/user-ids/{identity}        the TSS user id (a JSON string) of a user id or person id, "" when unknown
//   POST api/v1/authorities/query          users/roles whose id matches ObjectIdPattern, with their object data
//   POST api/v1/containments/query         the enabled roles that contain the URL SubjectObjectId
//   POST api/v1/lifecare-data/any-url      whether the user has a URL matching AnyUrlFilter ('*' wildcard)
//   POST api/v2/lifecare-data/user-role    "Kind|..." rows for a user (all or one role) or for a role alone
// Every call needs a bearer JWT for the audience WE.Platform.TSS.Service (401 otherwise).
using System.Text.RegularExpressions;

namespace Stubs;

public static class TssStub
{
    private const string Audience = "WE.Platform.TSS.Service";

    // SecurityObjectType numbers as the client sends them.
    private const int UserType = 2;
    private const int RoleType = 3;

    public static void Map(WebApplication app, StubData data)
    {
        var tss = data.Read<TssData>("tss.json");
        var g = app.MapGroup("/tss");
        g.AddEndpointFilter(async (context, next) =>
            Bearer.IsFor(context.HttpContext.Request, Audience) ? await next(context) : Results.Unauthorized());

        g.MapGet("api/v1/user-ids/{identity}", (string identity) => Results.Json(tss.FindUser(identity)?.Id ?? string.Empty));

        g.MapPost("api/v1/authorities/query", (AuthorityQuery query) =>
        {
            var pattern = Wildcard(string.IsNullOrEmpty(query.ObjectIdPattern) ? "*" : query.ObjectIdPattern);
            var found = new List<object>();
            if (query.SecurityObjectType is UserType or 0)
            {
                found.AddRange(tss.Users.Where(u => pattern.IsMatch(u.Id)).Select(UserObject));
            }
            if (query.SecurityObjectType is RoleType or 0)
            {
                found.AddRange(tss.Roles.Where(r => pattern.IsMatch(r.Id)).Select(RoleObject));
            }
            return Results.Json(new { resultCount = found.Count, authorities = found });
        });

        g.MapPost("api/v1/containments/query", (ContainmentQuery query) =>
        {
            // Roles containing the URL; the client asks for enabled roles only (EnabledByAdmin, EnabledByDate).
            var enabledOnly = query.ObjectStateFilter?.Contains(1) == true;
            var roles = tss.Roles
                .Where(r => r.Urls.Contains(query.SubjectObjectId, StringComparer.OrdinalIgnoreCase))
                .Where(r => !enabledOnly || !r.DisabledByAdmin)
                .Select(RoleObject)
                .ToList();
            return Results.Json(new { resultCount = roles.Count, containments = roles });
        });

        g.MapPost("api/v1/lifecare-data/any-url", (AnyUrlQuery query) =>
        {
            var user = tss.FindUser(query.User);
            var filter = Wildcard(query.AnyUrlFilter ?? string.Empty);
            var result = user != null && tss.RolesOf(user).SelectMany(r => r.Urls).Any(filter.IsMatch);
            return Results.Json(new { result });
        });

        g.MapPost("api/v2/lifecare-data/user-role", (UserRoleQuery query) =>
        {
            var rows = new List<string>();
            List<TssRole> roles;
            if (!string.IsNullOrEmpty(query.User))
            {
                var user = tss.FindUser(query.User);
                if (user == null) return Results.Json(new { result = rows });
                roles = tss.RolesOf(user)
                    .Where(r => string.IsNullOrEmpty(query.Role) || string.Equals(r.Id, query.Role, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                // A role the user does not hold gives nothing at all.
                if (!string.IsNullOrEmpty(query.Role) && roles.Count == 0) return Results.Json(new { result = rows });
                rows.Add($"UserData|{user.Id}|Object|Name|{user.Name}");
                rows.Add($"UserData|{user.Id}|Object|Description|{user.Description}");
                rows.Add($"UserData|{user.Id}|Object|SsnNormalized|{user.PersonId}");
                rows.Add($"UserData|{user.Id}|Object|HsaIdNormalized|{user.HsaId}");
                rows.Add($"UserData|{user.Id}|Logon|UserIsLocked|{(user.DisabledByAdmin ? "1" : "0")}");
            }
            else
            {
                roles = tss.Roles.Where(r => string.Equals(r.Id, query.Role, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            foreach (var role in roles)
            {
                rows.Add($"Role|{role.Id}");
                rows.Add($"RoleData|{role.Id}|Object|Name|{role.Name}");
                rows.AddRange(role.Groups.Select(group => $"Group|{group}"));
                rows.AddRange(role.Urls.Select(url => $"Url|{url}"));
                rows.AddRange(role.Functions.Select(f => $"Function|{f.Parent}|{f.Url}"));
            }
            return Results.Json(new { result = rows });
        });
    }

    private static object UserObject(TssUser u) => new
    {
        objectId = u.Id,
        objectType = UserType,
        accessStatus = new { disabledByAdmin = u.DisabledByAdmin, disabledByDate = false, disabledByTooManyLogonAttempts = false, disabledByLastLogonTime = false },
        objectData = new[]
        {
            Data("Object", "Name", u.Name),
            Data("Object", "Description", u.Description),
            Data("Object", "PID", u.PersonId),
            Data("Object", "SsnNormalized", u.PersonId),
            Data("Object", "HsaId", u.HsaId),
        }.Where(d => !string.IsNullOrEmpty(d.value)),
    };

    private static object RoleObject(TssRole r) => new
    {
        objectId = r.Id,
        objectType = RoleType,
        accessStatus = new { disabledByAdmin = r.DisabledByAdmin, disabledByDate = false, disabledByTooManyLogonAttempts = false, disabledByLastLogonTime = false },
        objectData = new[] { Data("Object", "Name", r.Name) },
    };

    private static ObjectData Data(string section, string key, string? value) => new(section, key, value);

    private record ObjectData(string section, string key, string? value);

    /// <summary>'*' matches any text, everything else literally, case-insensitive.</summary>
    private static Regex Wildcard(string pattern) =>
        new("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);

    private sealed class TssData
    {
        public List<TssUser> Users { get; set; } = [];
        public List<TssRole> Roles { get; set; } = [];

        /// <summary>By TSS user id, or by person id (digits compared, so 19121212-1212 finds 191212121212).</summary>
        public TssUser? FindUser(string? identity)
        {
            if (string.IsNullOrEmpty(identity)) return null;
            var digits = new string(identity.Where(char.IsDigit).ToArray());
            return Users.FirstOrDefault(u => string.Equals(u.Id, identity, StringComparison.OrdinalIgnoreCase))
                ?? Users.FirstOrDefault(u => digits.Length > 0 && u.PersonId != null
                    && (u.PersonId == digits || u.PersonId.EndsWith(digits, StringComparison.Ordinal) && digits.Length == 10));
        }

        public IEnumerable<TssRole> RolesOf(TssUser user) =>
            Roles.Where(r => user.Roles.Contains(r.Id, StringComparer.OrdinalIgnoreCase));
    }

    private sealed class TssUser
    {
        public string Id { get; set; } = string.Empty;
        public string? PersonId { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? HsaId { get; set; }
        public bool DisabledByAdmin { get; set; }
        public List<string> Roles { get; set; } = [];
    }

    private sealed class TssRole
    {
        public string Id { get; set; } = string.Empty;
        public string? Name { get; set; }
        public bool DisabledByAdmin { get; set; }
        public List<string> Groups { get; set; } = [];
        public List<string> Urls { get; set; } = [];
        public List<TssFunction> Functions { get; set; } = [];
    }

    private sealed record TssFunction(string Parent, string Url);

    private sealed record AuthorityQuery(string? SubjectObjectId, int SecurityObjectType, string? ObjectIdPattern);

    private sealed record ContainmentQuery(string? SubjectObjectId, int SecurityObjectType, List<int>? ObjectStateFilter);

    private sealed record AnyUrlQuery(string? User, string? AnyUrlFilter);

    private sealed record UserRoleQuery(string? User, string? Role);
}
