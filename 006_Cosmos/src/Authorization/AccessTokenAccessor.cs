/*
 * Keeps one access token per async flow in a static AsyncLocal, so each logical call chain sees
 * the token set in it or its callers.
 */
#nullable enable
namespace Cosmos.Authorization;

internal class AccessTokenAccessor : IAccessTokenAccessor
{
    private static readonly AsyncLocal<AccessTokenHolder> CurrentAccessToken = new();

    public string? AccessToken
    {
        get => CurrentAccessToken.Value?.AccessToken;
        set
        {
            AccessTokenHolder? holder = CurrentAccessToken.Value;
            if (holder != null)
            {
                // Blanking the shared holder also clears the token for flows that inherited it.
                holder.AccessToken = null;
            }
            if (value != null)
            {
                CurrentAccessToken.Value = new AccessTokenHolder { AccessToken = value };
            }
        }
    }

    private sealed class AccessTokenHolder
    {
        public string? AccessToken;
    }
}
