/*
 * Default scheme and display name for IdpWeb authentication; both use the same value.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Velletec.Security.Authentication.IdpWeb;

public static class IdpWebDefaults
{
    public const string AuthenticationScheme = "IdpWeb";

    public const string DisplayName = "IdpWeb";
}
