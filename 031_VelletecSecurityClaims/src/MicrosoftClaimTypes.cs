/*
 * Holds the full claim-type identifier for a directory tenant ID.
 */
namespace Velletec.Security.Claims
{
	public static class MicrosoftClaimTypes
	{
		public const string TenantId = "http://schemas.microsoft.com/identity/claims/tenantid";
	}
}
