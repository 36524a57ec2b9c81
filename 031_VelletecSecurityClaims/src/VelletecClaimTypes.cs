/*
 * Claim type identifiers, most built by appending a path segment to the private Namespace prefix.
 * As const fields, their values are copied into compiled callers, so a change here reaches other
 * assemblies only after they are rebuilt.
 */
namespace Velletec.Security.Claims
{
	public static class VelletecClaimTypes
	{
		/// <summary>
		/// This prefix is private, so other code sees only the combined type strings.
		/// </summary>
		private const string Namespace = "http://schemas.zaltaria.net/2013/03/identity/claims";

		public const string AccessToken = Namespace + "/accesstoken";
		public const string Action = Namespace + "/action";
		public const string ActualUpn = Namespace + "/actualupn";
		public const string ApiConsumer = Namespace + "/apiconsumer";
		/// <summary>
		/// Segments mix casing, as here; ClaimsFilter, and ClaimEqualityComparer by default, ignore
		/// case when matching types.
		/// </summary>
		public const string AuthenticationContext = Namespace + "/authenticationContext";
		public const string AuthorizationContext = Namespace + "/authorizationContext";
		public const string BluetoothAddress = Namespace + "/bluetoothaddress";
		public const string Controller = Namespace + "/controller";
		public const string Delegate = Namespace + "/delegate";
		public const string DeviceId = Namespace + "/deviceid";
		/// <summary>
		/// DomainId, IdentityKey, IpSessionId, LevelOfAssurance, PersonId, PersonName,
		/// RemoteIpAddress, RuntimeContext and TssUserId are in ClaimsFilter's basic list, so
		/// changing their values changes what BasicFilter keeps.
		/// </summary>
		public const string DomainId = Namespace + "/domainid";
		public const string EmploymentTitle = Namespace + "/employmenttitle";
		public const string ExternalDomainId = Namespace + "/externaldomainid";
		public const string FederationProfile = "/federationprofile";
		public const string Function = Namespace + "/function";
		public const string Group = Namespace + "/group";
		public const string IdentityKey = Namespace + "/identitykey";
		public const string IdentityKnownBy = Namespace + "/identityknownby";
		public const string ImpersonatedPersonId = Namespace + "/impersonatedPersonId";
		public const string IpSessionId = Namespace + "/ipsessionid";
		public const string LevelOfAssurance = Namespace + "/levelofassurance";
		public const string LoggedInUser = Namespace + "/loggedInUser";
		public const string PersonId = Namespace + "/personid";
		public const string PersonName = Namespace + "/personname";
		public const string Phone = Namespace + "/phone";
		public const string ProtectionLevel = Namespace + "/protectionLevel";
		public const string RemoteIpAddress = Namespace + "/remoteipaddress";
		public const string RuntimeContext = Namespace + "/runtimecontext";
		public const string SecurityDomainId = Namespace + "/securitydomainid";
		public const string Signature = Namespace + "/signature";
		public const string Title = Namespace + "/title";
		/// <summary>
		/// The member name and its segment differ here, so search by value when tracing claims of
		/// this type.
		/// </summary>
		public const string TssHsaId = Namespace + "/tssuserhsaid";
		public const string TssIdpUserId = Namespace + "/tssidpuserid";
		public const string TssPersonName = Namespace + "/tsspersonname";
		public const string TssRole = Namespace + "/tssrole";
		public const string TssSsn = Namespace + "/tssssn";
		public const string TssUserDescription = Namespace + "/tssuserdescription";
		public const string TssUserId = Namespace + "/tssuserid";
		public const string UserLocked = Namespace + "/userlocked";
	}
}
