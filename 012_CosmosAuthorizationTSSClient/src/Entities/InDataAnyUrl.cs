/*
 * A pair of user and URL filter values, both null until set.
 */
namespace Cosmos.Authorization.TSS.Client.Entities;
    
internal class InDataAnyUrl
{
    public string? User { get; set; }
    public string? AnyUrlFilter { get; set; }
}
