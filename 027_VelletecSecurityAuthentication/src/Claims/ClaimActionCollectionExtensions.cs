/*
 * Fluent helpers that turn claims, claim types and token property keys into claim actions and
 * append them to a ClaimActionCollection. Each call only adds actions, and their effect happens
 * later, when the collection runs them against an identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Velletec.Security.Authentication.Claims
{
    public static class ClaimActionCollectionExtensions
    {
        public static void Add(this ClaimActionCollection source, Claim claim)
        {
            source.Add(new StaticClaimAction(claim));
        }

        public static void AddRange(this ClaimActionCollection source, IEnumerable<Claim> claims)
        {
            // Each claim becomes its own StaticClaimAction, so it is added only when the identity
            // lacks that type and value.
            source.AddRange(claims.Select(x => new StaticClaimAction(x)));
        }

        public static void AddRange(this ClaimActionCollection source, IEnumerable<IClaimAction> claimActions)
        {
            source.AddRange(claimActions);
        }

        public static void DeleteClaim(this ClaimActionCollection collection, string claimType)
        {
            collection.Add(new DeleteClaimAction(claimType));
        }

        public static void DeleteClaims(this ClaimActionCollection collection, params string[] claimTypes)
        {
            // A null array throws, an empty array adds nothing, and each listed type gets its own
            // DeleteClaimAction.
            if (claimTypes == null)
            {
                throw new ArgumentNullException(nameof(claimTypes));
            }

            foreach (var claimType in claimTypes)
            {
                collection.Add(new DeleteClaimAction(claimType));
            }
        }

        public static void MapProperty(this ClaimActionCollection source, string claimType, string propertyKey)
        {
            source.Add(new PropertyClaimAction(claimType, propertyKey));
        }

        public static void MapProperty(this ClaimActionCollection source, string claimType, string propertyKey, string valueType)
        {
            // The argument order differs here: PropertyClaimAction takes the value type before the
            // property key, unlike this method's signature.
            source.Add(new PropertyClaimAction(claimType, valueType, propertyKey));
        }
    }
}
