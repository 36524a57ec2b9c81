/*
 * Contract for reading and replacing the current, possibly null, access token.
 */
#nullable enable
namespace Cosmos.Authorization;

public interface IAccessTokenAccessor
{
    string? AccessToken { get; set; }
}
