/*
 * String keys under which identity tokens store their properties; claim mappings and resolvers
 * look values up by these names. With IdentityToken, these lookups ignore case.
 */
namespace Velletec.Security.Authentication
{
    public static class IdentityTokenPropertyKeys
    {
        public const string Actor = "Actor";
        public const string AuthorizationContext = "AuthorizationContext";
        public const string Domain = "Domain";
        public const string ExternalAuthenticationMethod = "ExternalAuthenticationMethod";
        public const string FederationProfile = "FederationProfile";
        public const string FirstName = "FirstName";
        public const string Identity = "Identity";
        /// <summary>
        /// This names an entry in Properties and is separate from the IIdentityToken.IdentityKey
        /// member. The default claim mapping reads this entry.
        /// </summary>
        public const string IdentityKey = "Common.Welfare.IdentityKey";
        public const string IdpMethod = "IdpMethod";
        public const string IpSessionId = "IpSessionId";
        public const string LastName = "LastName";
        /// <summary>
        /// Stored under "LOA"; the default mapping turns it into an Integer-typed claim.
        /// </summary>
        public const string LevelOfAssurance = "LOA";
        public const string MethodTypeId = "MethodTypeID";
        public const string NameIdFormat = "NameIdFormat";
        public const string NameIdNameQualifier = "NameIdNameQualifier";
        public const string NameIdSpNameQualifier = "NameIdSPNameQualifier";
        public const string NetTypeId = "NetTypeID";
        public const string PersonId = "PersonId";
        public const string PersonName = "PersonName";
        public const string RelayState = "RelayState";
        public const string RuntimeContext = "RuntimeContext";
        public const string SamlSessionIndex = "SAMLSessionIndex";
        public const string SecurityDomain = "CiceronSecurityDomain";
        public const string UserHostAddress = "UserHostAddress";
        public const string UserId = "UserId";
        public const string UserIdWhenSecurityId = "UserIdWhenSecurityId";
    }
}
