using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Cosmos.Authorization;

namespace Cosmos.AspNetCore.Http;

public static class HttpContextExtensions
{
    /// <summary>
    /// Reads the same header-based context as the request overload; a missing header gives an empty
    /// context, never null.
    /// </summary>
    public static AuthorizationContext GetAuthorizationContext(this HttpContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        return context.Request.GetAuthorizationContext();
    }

    /// <summary>
    /// Replaces the current user's claims with the specified claims,
    /// then signs the user in again with the updated principal.
    /// </summary>
    /// <param name="context">The current HTTP context.</param>
    /// <param name="claims">The claims of the new identity.</param>
    /// <param name="scheme">The authentication scheme (null uses the default sign-in scheme).</param>
    public static async Task RefreshUserClaimsAsync(this HttpContext context,
        IEnumerable<Claim> claims,
        string scheme = null)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        // 1. Ensure we have an identity to update
        var currentIdentity = context.User.Identities.FirstOrDefault();
        // Only the first identity is carried over; any further identities on the principal are
        // dropped from the new one.
        if (currentIdentity == null)
            throw new InvalidOperationException("The current principal does not have any identities.");

        // 2. Preserve existing auth ticket metadata (IsPersistent, ExpiresUtc, etc.)
        var existingAuthProperties = context.Features
            .Get<IAuthenticateResultFeature>()?.AuthenticateResult?.Properties;

        // 3. Build a new ClaimsIdentity (carry over name & role claim types)
        var newIdentity = new ClaimsIdentity(
            claims,
            currentIdentity.AuthenticationType,
            currentIdentity.NameClaimType,
            currentIdentity.RoleClaimType
        );

        // 4. Replace the user on the HttpContext
        var newPrincipal = new ClaimsPrincipal(newIdentity);
        // SignInAsync only persists the principal for later requests; assigning User here makes
        // the rest of this request see the new claims as well.
        context.User = newPrincipal;

        // 5. Sign in again with the new principal
        await context.SignInAsync(scheme, newPrincipal, existingAuthProperties);
    }
}
