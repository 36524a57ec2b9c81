/*
 * Short claim names as used inside JSON Web Tokens. Several share member names with
 * VelletecClaimTypes, whose constants hold the long claim-type form.
 */
namespace Velletec.Security.Claims
{
	public static class VelletecJwtClaimNames
	{
		public const string DomainId = "domain_id";
		public const string FederationProfile = "federation_profile";
		public const string IdentityKey = "id_key";
		public const string IdpMethod = "idp_method";
		public const string IpSessionId = "idp_sid";
		public const string LevelOfAssurance = "loa";
		public const string PersonId = "person_id";
		public const string RemoteIpAddress = "remote_ip_addr";
		public const string RuntimeContext = "rt_ctx";
		public const string SecurityActor = "sec_act";
		public const string SecurityDomainId = "sec_domain_id";
		public const string TssUserId = "tss_user_id";
		public const string UserName = "user_name";
		/// <summary>
		/// These are const values compiled into callers, so changing one requires rebuilding
		/// dependent assemblies.
		/// </summary>
		public const string UserPrincipalName = "upn";
	}
}
