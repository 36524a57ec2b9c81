/*
 * Turns user, role and URL data from a remote authorization service into Claim objects. Each
 * public method builds a request, sends it through the injected HTTP client to a query endpoint,
 * and maps the reply to claims. Several of them go through GetClaimsInternalAsync, which posts a
 * user/role pair and parses the returned pipe-delimited rows. Each row is routed by its first
 * column through the static DataHandlers table to a TryCreate helper. A null reply is logged and
 * raised as InvalidOperationException, while missing identity and role inputs yield an empty
 * sequence without any remote call.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Cosmos.Authorization.TSS.Client.Constants;
using Cosmos.Authorization.TSS.Client.Entities;
using Cosmos.Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Velletec.Security.Claims;

namespace Cosmos.Authorization.TSS.Client.TssServiceFacade;

/// <summary>
/// Client for interacting with the TSS authorization service.
/// </summary>
internal class TssServiceFacade(ITssServiceHttpClient tssServiceHttpClient, ILogger<TssServiceFacade> logger) : ITssAuthorizationReader
{
    /// <summary>
    /// Null dependencies fail at construction time, so later methods can use both fields without
    /// checks.
    /// </summary>
    private readonly ITssServiceHttpClient _tssServiceHttpClient = tssServiceHttpClient ?? throw new ArgumentNullException(nameof(tssServiceHttpClient));
    private readonly ILogger<TssServiceFacade> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public async Task<IEnumerable<Claim>> GetClaimsAsync(ClaimsIdentity claimsIdentity, AuthorizationContext context)
    {
        // The identity comes from the tssuserid claim, with personid as the fallback; with neither
        // present no request is sent.
        if (!TryResolveIdentity(claimsIdentity, out var identity))
        {
            return [];
        }

        // HasClaim matches both type and exact value, so only identities whose actor claim equals
        // "Actor_Professional" get claims.
        if (!claimsIdentity.HasClaim("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/actor", "Actor_Professional"))
        {
            return [];
        }

        // A null context is replaced so TryGetValue can run; a missing "role" key leaves role
        // null, and the query is then by user only.
        context ??= [];

        context.TryGetValue("role", out var role);

        // The caller's context only supplies the role; the request itself always uses the default
        // authorization context.
        return await GetClaimsInternalAsync(identity, role, Constants.Constants.DefaultAuthorizationContext)!;
    }

    /// <summary>
    /// A null or empty identity makes GetClaimsInternalAsync return an empty sequence without
    /// calling the service.
    /// </summary>
    public async Task<IEnumerable<Claim>> GetClaimsAsync(string identity, CancellationToken cancellationToken = default)
        => await GetClaimsInternalAsync(identity, null, Constants.Constants.DefaultAuthorizationContext)!;

    public async Task<IEnumerable<Claim>> GetUserProfileClaimsAsync(string identity, CancellationToken cancellationToken = default)
    {
        // The reply is a JSON string literal. An empty reply is kept as is, because deserializing
        // empty text would throw JsonException; a reply of "\"u1\"" yields u1.
        var jsonUserId = await _tssServiceHttpClient.GetStringAsync("api/v1/user-ids/" + identity);

        var userId = string.IsNullOrEmpty(jsonUserId) ? jsonUserId : JsonSerializer.Deserialize<string>(jsonUserId);

        if (string.IsNullOrEmpty(userId))
        {
            return [];
        }

        // This claim is built directly rather than through CreateTssClaim, so it carries Claim's
        // default issuer instead of the issuer that CreateTssClaim sets.
        var claims = new List<Claim> { new("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid", userId) };

        // Asks for the user object whose id equals userId, with macros expanded, under the
        // "HCWCommon.Web" subject.
        var inData = new InDataAuthority
        {
            SubjectObjectId = "HCWCommon.Web",
            SecurityObjectType = SecurityObjectType.User,
            ObjectIdPattern = userId,
            ExpandMacros = true
        };

        var resultAuthorityContainer = await _tssServiceHttpClient.GetAsync<ResultAuthorityContainer>(
            "api/v1/authorities/query",
            JsonContent.Create(inData),
            Constants.Constants.DefaultAuthorizationContext
        );

        VerifyTssResponse(resultAuthorityContainer, "Failed to retrieve user profile claims, could not get data from api/v1/authorities/query");

        var resultAuthorities = resultAuthorityContainer.Authorities;
        // First throws InvalidOperationException when no returned authority has an ObjectId
        // exactly equal to userId.
        var resultAuthority = resultAuthorities.First(u => u.ObjectId == userId);

        // Verify object state
        if (resultAuthority.AccessStatus.DisabledByAdmin ||
            resultAuthority.AccessStatus.DisabledByDate ||
            resultAuthority.AccessStatus.DisabledByLastLogonTime ||
            resultAuthority.AccessStatus.DisabledByTooManyLogonAttempts)
        {
            // Any one of the four disable flags is enough to mark the user locked, with the value
            // "True".
            claims.Add(new("http://schemas.zaltaria.net/2013/03/identity/claims/userlocked", bool.TrueString));
        }

        // Profile claims are appended after the user id claim and any lock claim.
        CreateClaimsFromGetUserProfileData(claims, resultAuthority.ObjectData);

        return claims;
    }

    public async Task<IEnumerable<Claim>> GetClaimsByRoleAsync(string identity, string role, CancellationToken cancellationToken = default)
        => await GetClaimsInternalAsync(identity, role, Constants.Constants.DefaultAuthorizationContext)!;

    /// <summary>
    /// With a null identity, the result holds only the claims derived from rows, with no upn or
    /// tssuserid claims.
    /// </summary>
    public async Task<IEnumerable<Claim>> GetClaimsByRoleAsync(string role, CancellationToken cancellationToken = default)
        => await GetClaimsInternalAsync(null, role, Constants.Constants.DefaultAuthorizationContext)!;

    public async Task<IEnumerable<Claim>> GetUrlClaimsByRoleAsync(string role, CancellationToken cancellationToken = default)
    {
        var allClaims = await GetClaimsInternalAsync(null, role, Constants.Constants.DefaultAuthorizationContext);
        // Keeps only the uri claims, which come from "Url" rows parsed by TryCreateUrlClaim.
        return allClaims.Where(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/uri");
    }

    public async Task<IEnumerable<Claim>> GetRoleClaimsByUrlAsync(string url, CancellationToken cancellationToken = default)
    {
        // Searches recursively for role objects linked to the URL and restricts the result through
        // the two listed object states.
        var inData = new InDataContainment
        {
            SubjectObjectId = url,
            ObjectIdPattern = string.Empty,
            SecurityObjectType = SecurityObjectType.Role,
            SearchDirection = OrderDirection.Ascending,
            Recursive = true,
            ExpandMacros = true,
            IncludeMacroInResult = false,
            ObjectStateFilterWithOr = false,
            ObjectStateFilter = [SecurityObjectState.EnabledByAdmin, SecurityObjectState.EnabledByDate]
        };

        var resultContainment = await _tssServiceHttpClient.GetAsync<ResultContainmentContainer>(
            "api/v1/containments/query",
            JsonContent.Create(inData),
            Constants.Constants.DefaultAuthorizationContext
        );

        // Unlike the other queries, this one logs a message that names the operation before
        // throwing.
        if (resultContainment == null)
        {
            _logger.LogError("Failed to retrieve GetRoleIdsByUrlAsync.");
            throw new InvalidOperationException("Failed to retrieve GetRoleIdsByUrlAsync");
        }

        // A null containment list gives an empty result. The Select chain below is deferred, so
        // claims are rebuilt each time the caller enumerates them.
        var roleClaims = resultContainment.Containments ?? new List<ResultObjectDto>();
        return roleClaims
            .Select(c =>
            {
                var objectName = c.ObjectId;
                // The display name comes from the Object/Name data entry; when that entry or its
                // value is missing, the ObjectId is used as the name.
                var objectNameData = c.ObjectData?.FirstOrDefault(d => d is { Section: "Object", Key: "Name" });
                if (objectNameData?.Value != null)
                    objectName = objectNameData.Value;

                return new TssRoleData(c.ObjectId, objectName);
            })
            .Select(roleData =>
            {
                // For example, TssRoleData("r1", "Admin") becomes {"id":"r1","name":"Admin"}, the
                // same shape that TryCreateRoleDataClaim produces.
                var roleDataAsJson = TssRoleData.Serialize(roleData);
                return CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tssrole", roleDataAsJson);
            });
    }

    public async Task<bool> HasAccessToUrl(string userId, string urlFilter)
    {
        var inData = new InDataAnyUrl
        {
            User = userId,
            AnyUrlFilter = urlFilter
        };

        var result = await _tssServiceHttpClient
            .GetAsync<ResultAnyUrl>("api/v1/lifecare-data/any-url", JsonContent.Create(inData), Constants.Constants.DefaultAuthorizationContext);

        // A null reply throws; otherwise the service's boolean Result is returned unchanged.
        VerifyTssResponse(result, "Failed to retrieve HasAccessToUrl");

        return result.Result;
    }

    private async Task<IEnumerable<Claim>> GetClaimsInternalAsync(string? identity, string? role, AuthorizationContext? authorizationContext)
    {
        // At least one of identity and role must be non-empty; otherwise nothing is sent.
        if (string.IsNullOrEmpty(identity) && string.IsNullOrEmpty(role))
        {
            return [];
        }

        // The missing side of the pair is sent as an empty string, not as null.
        var inData = new InDataUserRole
        {
            User = identity ?? string.Empty,
            Role = role ?? string.Empty
        };

        var resultUserRole = await _tssServiceHttpClient.GetAsync<ResultUserRole>("api/v2/lifecare-data/user-role", JsonContent.Create(inData), authorizationContext);

        if (resultUserRole == null)
        {
            _logger.LogError("Failed to retrieve user role data");
            throw new InvalidOperationException("Failed to get claims");
        }

        // When Result is null or empty, even a known identity yields no claims, because the upn
        // and tssuserid claims below are only added when rows exist.
        var dataList = resultUserRole.Result ?? [];

        var claims = new List<Claim>();
        if (dataList.Count == 0)
        {
            return claims;
        }

        if (!string.IsNullOrEmpty(identity))
        {
            // The identity claims come first in the list, ahead of every claim derived from rows.
            claims.Add(CreateTssClaim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn", identity));
            claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid", identity));
        }

        claims.AddRange(GetClaimsFromDataList(dataList));

        return claims;
    }

    private static bool TryResolveIdentity(ClaimsIdentity claimsIdentity, [NotNullWhen(true)] out string? identity)
    {
        // FindFirstValue returns null for an absent claim; empty values are skipped too, so a
        // blank tssuserid falls through to personid.
        var tssUserId = claimsIdentity.FindFirstValue("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid");
        if (!string.IsNullOrEmpty(tssUserId))
        {
            identity = tssUserId;
            return true;
        }

        var personId = claimsIdentity.FindFirstValue("http://schemas.zaltaria.net/2013/03/identity/claims/personid");
        if (!string.IsNullOrEmpty(personId))
        {
            identity = personId;
            return true;
        }

        identity = null;
        return false;
    }

    /// <summary>
    /// Every claim built here carries "ProcapitaTss" (VelletecClaimIssuers.ProcapitaTss) as its issuer, the issuer
    /// TssPersonIdClaimsFilter trusts.
    /// </summary>
    private static Claim CreateTssClaim(
        string type,
        string value,
        string valueType = ClaimValueTypes.String) => new(type, value, valueType, VelletecClaimIssuers.ProcapitaTss);

    private static List<Claim> GetClaimsFromDataList(List<string> dataList)
    {
        var claims = new List<Claim>();
        // Each row is a pipe-delimited record whose first column selects the handler; a row such
        // as "Role|Admin" splits into ["Role", "Admin"]. The fifth column, the value, keeps the
        // rest of the row, '|' included.
        var columnsList = dataList.Select(row => row.Split('|', 5));

        foreach (var columns in columnsList)
        {
            // Split always returns at least one element, so columns[0] exists; rows whose first
            // column has no handler are skipped silently.
            if (!DataHandlers.TryGetValue(columns[0], out var handler)) continue;

            // A handler returns an empty list for a malformed row, so bad rows add nothing.
            claims.AddRange(handler(columns));
        }

        return claims;
    }

    /// <summary>
    /// Expects rows shaped UserData|id|section|key|value, where column 1 is not read. Because of
    /// the five-column split, "UserData|x|Object|Name|A|B" yields the name "A|B".
    /// </summary>
    private static bool TryCreateUserClaims(IReadOnlyList<string> columns, out List<Claim> claims)
    {
        claims = [];

        if (columns.Count < 5)
            return false;

        var section = columns[2];
        var key = columns[3];
        var value = columns[4];

        // If any of section, key or value is empty, the row produces no claims.
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            return false;

        switch (section)
        {
            case "Object" when key == "Name":
                claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tsspersonname", value));
                break;
            case "Object" when key == "Description":
                claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserdescription", value));
                break;
            case "Object" when key == "SsnNormalized":
                // The value has to pass Ssn.TryCreate. Both claims carry ssn.Id rather than the
                // raw text, and when parsing fails neither claim is added.
                if (!Ssn.TryCreate(value, out var ssn)) break;

                claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/personid", ssn.Id));

                claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tssssn", ssn.Id));
                break;
            case "Object" when key == "HsaIdNormalized":
                if (!HsaId.TryCreate(value, out var hsaId)) break;
                
                claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserhsaid", hsaId.Id));
                break;
            case "Logon" when key == "UserIsLocked":
                // Only "1" adds a lock claim; any other value adds nothing, so the method then
                // returns false.
                if (ToBool(value)) claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/userlocked", bool.TrueString));
                break;
        }

        // Returns true only when at least one claim was added; section and key pairs that match no
        // case return false.
        return claims.Count > 0;
    }

    private static bool TryCreateRoleClaim(IReadOnlyList<string> columns, [NotNullWhen(true)] out Claim? claim)
    {
        if (columns.Count < 2)
        {
            claim = null;
            return false;
        }

        // Columns after the second are ignored. The type is the standard role claim type, which is
        // the default RoleClaimType of ClaimsIdentity, so IsInRole can read these claims.
        claim = CreateTssClaim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", columns[1]);
        return true;
    }

    private static bool TryCreateRoleDataClaim(IReadOnlyList<string> columns, [NotNullWhen(true)] out Claim? claim)
    {
        if (columns.Count < 5)
        {
            claim = null;
            return false;
        }

        // A RoleData row counts only when its section is "Object" and its key is "Name"; column 1
        // becomes the role id and column 4 the display name.
        if (columns[2] != "Object" || columns[3] != "Name")
        {
            claim = null;
            return false;
        }

        var roleData = new TssRoleData(columns[1], columns[4]);
        var roleDataAsJson = TssRoleData.Serialize(roleData);

        claim = CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tssrole", roleDataAsJson);
        return true;
    }

    /// <summary>
    /// The comparison is exact, so "true", "True" and " 1" all read as false.
    /// </summary>
    private static bool ToBool(string tssBool) => tssBool == "1";

    private static bool TryCreateGroupClaim(IReadOnlyList<string> columns, [NotNullWhen(true)] out Claim? claim)
    {
        if (columns.Count < 2)
        {
            claim = null;
            return false;
        }

        // Any columns after the second are ignored.
        claim = CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/group", columns[1]);
        return true;
    }

    private static bool TryCreateUrlClaim(IReadOnlyList<string> columns, [NotNullWhen(true)] out Claim? claim)
    {
        if (columns.Count < 2)
        {
            claim = null;
            return false;
        }

        // The URL is stored as sent, with no parsing.
        claim = CreateTssClaim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/uri", columns[1]);
        return true;
    }

    private static bool TryCreateFunctionClaim(IReadOnlyList<string> columns, [NotNullWhen(true)] out Claim? claim)
    {
        if (columns.Count < 3)
        {
            claim = null;
            return false;
        }

        var parentFunctionCodeOrHomeUrl = columns[1];

        var urlParts = columns[2].Split('?', 2);
        // Only the first '?' separates path from query. With no '?', the path is used as is.
        var url = urlParts.Length > 1 ? urlParts[0] + "+" + urlParts[1] : urlParts[0];

        // For example, "Function|F1|/app/page?x=1&y=2" gives F1+/app/page+x=1&y=2, while
        // "Function|F1|/home" gives F1+/home.
        claim = CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/function", parentFunctionCodeOrHomeUrl + "+" + url);
        return true;
    }

    /// <summary>
    /// Entries with an empty key, section or value, or with a section other than "Object", are
    /// skipped. The keys read here (PID, SsnNormalized, HsaId) differ from the ones the row parser
    /// reads, and values go into claims without Ssn or HsaId parsing.
    /// </summary>
    private static void CreateClaimsFromGetUserProfileData(List<Claim> claims, IEnumerable<ResultObjectData> userProfileData)
    {
        foreach (var data in userProfileData)
        {
            if (string.IsNullOrEmpty(data.Key)) continue;
            if (string.IsNullOrEmpty(data.Section)) continue;
            if (string.IsNullOrEmpty(data.Value)) continue;

            if (data is not { Section: "Object" }) continue;

            switch (data.Key)
            {
                case "Name":
                    claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tsspersonname", data.Value));
                    break;
                case "Description":
                    claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserdescription", data.Value));
                    break;
                case "PID":
                    claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/personid", data.Value));
                    break;
                case "SsnNormalized":
                    claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tssssn", data.Value));
                    break;
                case "HsaId":
                    claims.Add(CreateTssClaim("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserhsaid", data.Value));
                    break;
            }
        }
    }

    /// <summary>
    /// The dynamic parameter lets a single null check serve every reply type. A non-null reply
    /// returns at once; a null one is logged and raised as InvalidOperationException.
    /// </summary>
    private void VerifyTssResponse(dynamic response, string description)
    {
        if (response != null) return;

        _logger.LogError("Failed to retrieve user role data");
        throw new InvalidOperationException("Failed to get claims");
    }

    /// <summary>
    /// Role id and display name, stored as the JSON value of tssrole claims. Serialize and
    /// Deserialize share the camelCase options, so a round trip uses the property names "id" and
    /// "name".
    /// </summary>
    internal sealed record TssRoleData(string Id, string Name)
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        public static TssRoleData Deserialize(string roleDataAsJson)
        {
            try
            {
                // A JSON literal null also yields null here, so callers must check the result even
                // when no exception was thrown.
                return JsonSerializer.Deserialize<TssRoleData>(roleDataAsJson, JsonOptions)!;
            }
            catch (JsonException)
            {
                // Malformed JSON returns null instead of throwing; JsonException is the only
                // exception caught here.
                return null!;
            }
        }

        public static string Serialize(TssRoleData roleData) => JsonSerializer.Serialize(roleData, JsonOptions);
    }

    // Dispatch table for parsing claim columns
    private static readonly Dictionary<string, Func<string[], List<Claim>>> DataHandlers = new()
    {
        ["UserData"] = columns =>
            TryCreateUserClaims(columns, out var claim) ? claim : [],
        ["Role"] = columns =>
            TryCreateRoleClaim(columns, out var claim) ? [claim] : [],
        ["RoleData"] = columns =>
            TryCreateRoleDataClaim(columns, out var claim) ? [claim] : [],
        ["Group"] = columns =>
            TryCreateGroupClaim(columns, out var claim) ? [claim] : [],
        ["Url"] = columns =>
            TryCreateUrlClaim(columns, out var claim) ? [claim] : [],
        ["Function"] = columns =>
            TryCreateFunctionClaim(columns, out var claim) ? [claim] : [],
    };
}
