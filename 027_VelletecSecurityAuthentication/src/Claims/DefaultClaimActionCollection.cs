/*
 * Builds the standard set of claim actions once, in a static constructor, and passes that shared
 * set to each new instance's base constructor. Most entries copy one token property into a claim.
 * The name, name identifier, UPN, person name and tssuserid claims use private resolvers with
 * fallbacks, which turn empty strings into null so that CustomClaimAction adds nothing when no
 * value is found.
 */
using System;
using System.Security.Claims;

namespace Velletec.Security.Authentication.Claims
{
    public class DefaultClaimActionCollection : ClaimActionCollection
    {
        private static readonly ClaimActionCollection Default;

        static DefaultClaimActionCollection()
        {
            Default = new ClaimActionCollection();

            Default.MapProperty(ClaimTypes.Actor, IdentityTokenPropertyKeys.Actor);
            Default.MapProperty(ClaimTypes.AuthenticationMethod, IdentityTokenPropertyKeys.IdpMethod);
            Default.MapProperty(ClaimTypes.GivenName, IdentityTokenPropertyKeys.FirstName);
            // Name and NameIdentifier use the same resolver, so they get the same value for a
            // given token.
            Default.Add(new CustomClaimAction(ClaimTypes.Name, GetPersonIdOrUserIdOrIdentity));
            Default.Add(new CustomClaimAction(ClaimTypes.NameIdentifier, GetPersonIdOrUserIdOrIdentity));
            Default.MapProperty(ClaimTypes.Surname, IdentityTokenPropertyKeys.LastName);
            // UPN and the tssuserid claim below both come from GetUserId, including its
            // substitution for the security-id marker.
            Default.Add(new CustomClaimAction(ClaimTypes.Upn, GetUserId));

            Default.MapProperty("http://schemas.zaltaria.net/2013/03/identity/claims/domainid", IdentityTokenPropertyKeys.Domain);
            Default.MapProperty("/federationprofile", IdentityTokenPropertyKeys.FederationProfile);
            Default.MapProperty("http://schemas.zaltaria.net/2013/03/identity/claims/identitykey", IdentityTokenPropertyKeys.IdentityKey);
            Default.MapProperty("http://schemas.zaltaria.net/2013/03/identity/claims/ipsessionid", IdentityTokenPropertyKeys.IpSessionId);
            // This is the only mapping with a non-string value type: the level-of-assurance
            // property becomes an Integer-typed claim, and the value itself is neither parsed nor
            // checked.
            Default.MapProperty("http://schemas.zaltaria.net/2013/03/identity/claims/levelofassurance", IdentityTokenPropertyKeys.LevelOfAssurance, ClaimValueTypes.Integer);
            Default.MapProperty("http://schemas.zaltaria.net/2013/03/identity/claims/personid", IdentityTokenPropertyKeys.PersonId);
            Default.Add(new CustomClaimAction("http://schemas.zaltaria.net/2013/03/identity/claims/personname", GetPersonName));
            Default.MapProperty("http://schemas.zaltaria.net/2013/03/identity/claims/remoteipaddress", IdentityTokenPropertyKeys.UserHostAddress);
            Default.MapProperty("http://schemas.zaltaria.net/2013/03/identity/claims/runtimecontext", IdentityTokenPropertyKeys.RuntimeContext);
            Default.MapProperty("http://schemas.zaltaria.net/2013/03/identity/claims/authenticationContext", IdentityTokenPropertyKeys.ExternalAuthenticationMethod);
            Default.Add(new CustomClaimAction("http://schemas.zaltaria.net/2013/03/identity/claims/tssuserid", GetUserId));
        }

        public DefaultClaimActionCollection()
            : base(Default)
        {
        }

        private static string GetIdentity(IIdentityToken token)
        {
            return GetValueOrNull(token, IdentityTokenPropertyKeys.Identity);
        }

        private static string GetPersonId(IIdentityToken token)
        {
            return GetValueOrNull(token, IdentityTokenPropertyKeys.PersonId);
        }

        private static string GetPersonIdOrUserIdOrIdentity(IIdentityToken token)
        {
            // Example: with PersonId empty and UserId "u1", GetPersonId gives null, so "u1" is
            // used. If all three are missing or empty, the result is null and no claim is added.
            return GetPersonId(token) ?? GetUserId(token) ?? GetIdentity(token);
        }

        private static string GetPersonName(IIdentityToken token)
        {
            var personName = token.GetPropertyValue(IdentityTokenPropertyKeys.PersonName);

            if (!string.IsNullOrEmpty(personName))
            {
                return personName;
            }

            var firstName = token.GetPropertyValue(IdentityTokenPropertyKeys.FirstName);
            var lastName = token.GetPropertyValue(IdentityTokenPropertyKeys.LastName);

            // Example: FirstName "Ann" with no LastName gives "Ann ", which Trim turns into "Ann".
            // With neither name the result is empty and the action skips it. PersonName wins
            // whenever it is non-empty.
            return (firstName + " " + lastName).Trim();
        }

        private static string GetUserId(IIdentityToken token)
        {
            var userId = token.GetPropertyValue(IdentityTokenPropertyKeys.UserId);

            // When UserId holds the marker "@SecurityId" in any case and the token has a
            // UserIdWhenSecurityId entry, that entry replaces it. Without that entry, the marker
            // itself is returned.
            if (string.Equals(userId, "@SecurityId", StringComparison.OrdinalIgnoreCase)
                && token.TryGetPropertyValue(IdentityTokenPropertyKeys.UserIdWhenSecurityId, out var securityUserId))
            {
                userId = securityUserId;
            }

            return GetValueOrNull(userId);
        }

        private static string GetValueOrNull(IIdentityToken token, string key)
        {
            return GetValueOrNull(token.GetPropertyValue(key));
        }

        /// <summary>
        /// Empty strings become null because ?? falls through only on null, not on empty strings.
        /// </summary>
        private static string GetValueOrNull(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
