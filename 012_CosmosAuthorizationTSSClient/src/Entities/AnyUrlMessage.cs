/*
 * The primary constructor copies realm, user id and URL filter into settable properties, and the
 * user id is stored in Id.
 */
namespace Cosmos.Authorization.TSS.Client.Entities;

internal class AnyUrlMessage(string realm, string userId, string urlFilter)
{
    public string Realm { get; set; } = realm;
    public string Id { get; set; } = userId;
    public string UrlFilter { get; set; } = urlFilter;
}
