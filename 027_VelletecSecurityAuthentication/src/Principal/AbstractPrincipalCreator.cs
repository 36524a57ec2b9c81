/*
 * Builds a ClaimsPrincipal from an identity token in a fixed sequence. A subclass supplies the
 * initial claims, the authentication, name and role claim types are chosen from those claims and
 * the parameters, a ClaimsIdentity is built, and then the parameters' claim actions edit it. Each
 * stage is virtual. The parameters object must not be null, because each stage dereferences it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Principal
{
    public abstract class AbstractPrincipalCreator : IPrincipalCreator
    {
        protected abstract Task<IEnumerable<Claim>> GetClaimsAsync(IIdentityToken token, CreatePrincipalParameters parameters, string issuer);

        public virtual async Task<ClaimsPrincipal> CreateAsync(IIdentityToken token, CreatePrincipalParameters parameters, string issuer)
        {
            var identity = await CreateIdentityAsync(token, parameters, issuer);
            return new ClaimsPrincipal(identity);
        }

        protected virtual async Task<ClaimsIdentity> CreateIdentityAsync(IIdentityToken token, CreatePrincipalParameters parameters, string issuer)
        {
            // The claims are materialized once, because the same list feeds both the
            // authentication-type lookup and the identity constructor.
            var claims = (await GetClaimsAsync(token, parameters, issuer)).ToList();
            // The authentication type is chosen before the claim actions run, so an
            // AuthenticationMethod claim added by an action, such as the default IdpMethod
            // mapping, does not change it.
            var authenticationType = GetAuthenticationType(claims, token, parameters, issuer);
            var nameClaimType = GetNameClaimType(token, parameters, issuer);
            var roleClaimType = GetRoleClaimType(token, parameters, issuer);

            var identity =
                new ClaimsIdentity(
                    claims: claims,
                    authenticationType: authenticationType,
                    nameType: nameClaimType,
                    roleType: roleClaimType);

            // Actions run after construction so they see the provider's claims: duplicate checks
            // skip values already present, and delete actions can remove them.
            RunClaimActions(identity, token, parameters, issuer);

            return identity;
        }

        protected virtual string GetAuthenticationType(IEnumerable<Claim> claims, IIdentityToken token, CreatePrincipalParameters parameters, string issuer)
        {
            // Example: with no AuthenticationMethod claim, no retriever and AuthenticationType
            // "Cookies", the result is "Cookies". If all of these are empty, the issuer is used.
            return FirstWithValue(
                GetValue(claims, ClaimTypes.AuthenticationMethod),
                parameters.AuthenticationTypeRetriever?.Invoke(token, issuer),
                parameters.AuthenticationType,
                issuer);
        }

        protected virtual string GetNameClaimType(IIdentityToken token, CreatePrincipalParameters parameters, string issuer)
        {
            // If both are null or empty this returns null, and ClaimsIdentity then uses its
            // default name claim type.
            return FirstWithValue(
                parameters.NameClaimTypeRetriever?.Invoke(token, issuer),
                parameters.NameClaimType);
        }

        protected virtual string GetRoleClaimType(IIdentityToken token, CreatePrincipalParameters parameters, string issuer)
        {
            return FirstWithValue(
                parameters.RoleClaimTypeRetriever?.Invoke(token, issuer),
                parameters.RoleClaimType);
        }

        protected virtual void RunClaimActions(ClaimsIdentity identity, IIdentityToken token, CreatePrincipalParameters parameters, string issuer)
        {
            parameters.ClaimActions.Run(identity, token, issuer);
        }

        private static string FirstWithValue(params string[] strings)
        {
            return strings == null ? null : strings.FirstOrDefault(s => !string.IsNullOrEmpty(s));
        }

        private static string GetValue(IEnumerable<Claim> claims, string type)
        {
            return claims?.FirstOrDefault(x => x.Type == type)?.Value;
        }
    }
}
