/*
 * Cookie names passed alongside the matching parameter names when the challenge event resolves
 * actor, profile, domain and method.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Velletec.Security.Authentication.IdpWeb;

public static class IdpWebCookieNames
{
    public const string Actor = "actor";

    public const string FederationProfile = "federationprofile";

    public const string MetaDomain = "metadomain";

    public const string Method = "idpmethod";
}
