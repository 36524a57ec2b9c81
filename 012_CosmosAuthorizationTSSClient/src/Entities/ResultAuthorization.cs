using System.Diagnostics.CodeAnalysis;

namespace Cosmos.Authorization.TSS.Client.Entities;

/// <summary>
/// ResultCount is reported separately from Authorities, which may be null when the reply omits it.
/// </summary>
internal class ResultAuthorityContainer
{
    public int ResultCount { get; set; }

    public IEnumerable<ResultAuthority>? Authorities { get; set; }
}

/// <summary>
/// As with authorities, Users may be null even when ResultCount is set.
/// </summary>
internal class ResultSearchUsersContainer
{
    public int ResultCount { get; set; }

    public IEnumerable<ResultSearchUser>? Users { get; set; }
}

public class ResultContainmentContainer
{
    public int ResultCount { get; set; }
    public List<ResultObjectDto> Containments { get; set; } = [];
    /// <summary>
    /// Returns a new instance on each access, with an empty Containments list.
    /// </summary>
    public static ResultContainmentContainer Empty => new();
}

/// <summary>
/// Result containing object data
/// </summary>
internal class ResultAuthority
{
    public string ObjectId { get; set; } = string.Empty;

    public SecurityObjectType ObjectType { get; set; }

    public AccessStatus AccessStatus { get; set; } = new();

    /// <summary>
    /// Null when the reply carries no object data.
    /// </summary>
    public List<ResultObjectData>? ObjectData { get; set; }
}

/// <summary>
/// Result containing object data
/// </summary>
public class ResultObjectDto
{
    public string ObjectId { get; set; } = string.Empty;

    public SecurityObjectType ObjectType { get; set; }

    public AccessStatus AccessStatus { get; set; } = new();

    /// <summary>
    /// Null when the reply carries no object data.
    /// </summary>
    public List<ResultObjectData>? ObjectData { get; set; }
}

/// <summary>
/// Result containing user data
/// </summary>
internal class ResultSearchUser
{
    public string ObjectId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Ssn { get; set; } = string.Empty;
    public string HsaId { get; set; } = string.Empty;
    public string IdpUserId { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public IEnumerable<AuthorizedRole> Roles { get; set; } = [];
    public AccessStatus AccessStatus { get; set; } = new();
    public IEnumerable<string> LoginMethods { get; set; } = [];
    /// <summary>
    /// These dates keep DateTime.MinValue when the reply omits them.
    /// </summary>
    public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }
    public DateTime LastLogonTime { get; set; }
    public DateTime PasswordChangedTime { get; set; }
}

/// <summary>
/// Represents role that user is authorized to enter system with
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Contains no decision or flow logic")]
internal class AuthorizedRole
{
    /// <summary>
    /// Object id of the role
    /// </summary>
    public string RoleId { get; set; } = string.Empty;

    /// <summary>
    /// Name of the object
    /// </summary>
    public string RoleName { get; set; } = string.Empty;

    /// <summary>
    /// Indicator if user is authorized to login to the system with this specific role
    /// </summary>
    public bool Authorized { get; set; }
}
