/*
 * Holds the short JWT claim name for the same tenant ID.
 */
namespace Velletec.Security.Claims
{
	public static class MicrosoftJwtClaimNames
	{
		public const string TenantId = "tid";
	}
}
