/*
 * Defines the enums and request shapes used to query security objects. A TssDataFilter holds one
 * section/key/value comparison. InDataAuthority and InDataContainment carry a subject id, an
 * object type, an id pattern, filters, state filters and optional paging. InDataContainment adds a
 * search direction, recursion and an object status. InDataUserRole maps object types to string
 * lists.
 */
using System.Collections;
using Velletec.TSS.Client.Abstractions;

namespace Cosmos.Authorization.TSS.Client.Entities;

/// <summary>
/// Descending is the first member and has value 0, so an OrderDirection property that is never
/// assigned holds Descending.
/// </summary>
internal enum OrderDirection
{
    Descending,
    Ascending
}

/// <summary>
/// None has value 0 and is the value of an unassigned operator.
/// </summary>
internal enum ComparisionOperator
{
    None,
    Equal,
    EqualWithWildCard,
    NotEqual,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual
}

/// <summary>
/// Section and Key have no setter and start empty, so only Value and ComparisionOperator can change
/// after construction.
/// </summary>
internal class TssDataFilter
{
    public string Section { get; } = string.Empty;
    public string Key { get; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public ComparisionOperator ComparisionOperator { get; set; }
}

/// <summary>
/// All has value 0, so a request whose SecurityObjectType is never assigned carries All.
/// </summary>
public enum SecurityObjectType
{
    All,
    Configuration,
    User,
    Role,
    Service,
    Group,
    Workstation,
    Component,
    Module,
    External,
    Sql,
    Url,
    Server,
    Unknown,
    SystemComponent,
    ExternalRole,
    ServiceOperation,
    Organization,
    LinkedUser,
    FlowComponent
}

internal enum SecurityObjectState
{
    DisabledByAdmin,
    EnabledByAdmin,
    DisabledByDate,
    EnabledByDate,
    DisabledByTooManyLogonAttempts,
    NotDisabledByTooManyLogonAttempts,
    DisabledByLastLogonTime,
    NotDisabledByLastLogonTime
}

internal class InDataAuthority
{
    public string SubjectObjectId { get; set; } = string.Empty;
    public SecurityObjectType SecurityObjectType { get; set; }
    public string ObjectIdPattern { get; set; } = string.Empty;
    public IEnumerable<TssDataFilter> Filter { get; set; } = [];
    public bool ExpandMacros { get; set; }
    public bool IncludeMacroInResult { get; set; }
    public IEnumerable<SecurityObjectState> ObjectStateFilter { get; set; } = [];
    /// <summary>
    /// This defaults to true, while FilterWithOr defaults to false.
    /// </summary>
    public bool ObjectStateFilterWithOr { get; set; } = true;
    public int? OffSet { get; set; }
    public int? Limit { get; set; }
    public bool FilterWithOr { get; set; }
}
    
internal class InDataContainment
{
    public string SubjectObjectId { get; set; } = string.Empty;
    public SecurityObjectType SecurityObjectType { get; set; }
    /// <summary>
    /// This is not initialized, so it defaults to Descending.
    /// </summary>
    public OrderDirection SearchDirection { get; set; }
    public bool Recursive { get; set; }
    public string ObjectIdPattern { get; set; } = string.Empty;
    public IEnumerable<TssDataFilter> Filter { get; set; } = [];
    public bool ExpandMacros { get; set; }
    public bool IncludeMacroInResult { get; set; }
    public SecurityObjectStatus SecurityObjectStatus { get; set; }
    public IEnumerable<SecurityObjectState> ObjectStateFilter { get; set; } = [];
    public bool ObjectStateFilterWithOr { get; set; } = true;
    public int? OffSet { get; set; }
    public int? Limit { get; set; }
    public bool FilterWithOr { get; set; }
}
    
public class InDataUserRole
{
    public string? User { get; set; }
    public string? Role { get; set; }
    /// <summary>
    /// Keyed by object type, with each key mapping to a list of strings; it starts as an empty
    /// dictionary.
    /// </summary>
    public Dictionary<SecurityObjectType, List<string>> Filters { get; set; } = new();
}
