/*
 * Defines the fields a user search can be ordered by, and the search request: id pattern, filters,
 * state filters, paging, roles and ordering.
 */
namespace Cosmos.Authorization.TSS.Client.Entities;

internal enum SearchUserOrderField
{
    None,
    UserId,
    Name,
    Ssn,
    HsaId,
    Description,
    Status,
    LoginMethod,
    ValidFrom,
    ValidTo,
    LastLogonTime,
    PasswordChangedTime,
    IdpUserId
}

internal class InDataSearchUser
{
    public string ObjectIdPattern { get; set; } = string.Empty;
    public IEnumerable<TssDataFilter> Filter { get; set; } = [];
    public IEnumerable<SecurityObjectState> ObjectStateFilter { get; set; } = [];
    public bool ObjectStateFilterWithOr { get; set; } = true;
    public int? OffSet { get; set; }
    public int? Limit { get; set; }
    public bool FilterWithOr { get; set; }
    public IEnumerable<string> Roles { get; set; } = [];
    /// <summary>
    /// This defaults to None, which is value 0.
    /// </summary>
    public SearchUserOrderField OrderField { get; set; }
    /// <summary>
    /// It is set to Ascending explicitly; if left unset it would be Descending, the enum's zero
    /// value.
    /// </summary>
    public OrderDirection OrderDirection { get; set; } = OrderDirection.Ascending;
}
