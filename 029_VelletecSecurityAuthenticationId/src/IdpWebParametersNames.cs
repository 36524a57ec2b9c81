/*
 * Parameter names the challenge event passes to GetValue for actor, federation profile, domain and
 * method, plus a UI culture name.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Velletec.Security.Authentication.IdpWeb;

public static class IdpWebParametersNames
{
    public const string Actor = "actor";

    public const string FederationProfile = "federationprofile";

    /// <summary>
    /// Unlike the other names, this differs from its cookie name, "metadomain".
    /// </summary>
    public const string MetaDomain = "domain";

    public const string Method = "idpmethod";

    public const string UiCulture = "uiculture";
}
