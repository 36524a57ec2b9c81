/*
 * Token accessor shared as one instance: reads always return null, and assigned values are
 * discarded.
 */
#nullable enable
namespace Cosmos.Authorization;

public class NullAccessTokenAccessor : IAccessTokenAccessor
{
    private NullAccessTokenAccessor()
    {

    }

    public static IAccessTokenAccessor Instance { get; } = new NullAccessTokenAccessor();

    public string? AccessToken
    {
        get => null;
        set => value = null;
    }
}
