/*
 * Constant key names for product and role context entries.
 */
namespace Cosmos.Authorization;

public static class AuthorizationContextKeys
{
    public const string Product = "product";
    public const string Role = "role";
}
