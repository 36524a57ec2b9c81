/*
 * Holds internal names for the JWT creator and the resource agent HTTP client, plus a default
 * authorization context built from the common web role.
 */
namespace Cosmos.Authorization.TSS.Client.Constants;

internal class Constants
{
    internal const string JwtCreatorName = "Cosmos.Authorization.TSSAuthorizationReader.JwtCreator";

    internal const string ResourceAgentJwtCreatorName = "Cosmos.Authorization.TSS.Client.ResourceAgentHttpClient";

    internal const string CommonWebRole = "HCWCommon.Web";
    internal const string SystemUser = "HCWWeb";

    /// <summary>
    /// This is one shared static instance, and the collection initializer gives it a single "role"
    /// entry set to CommonWebRole.
    /// </summary>
    internal static AuthorizationContext DefaultAuthorizationContext = new()
    {
        { "role", CommonWebRole }
    };
}
