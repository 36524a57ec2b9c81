/*
 * Defines one step that edits a ClaimsIdentity using an identity token and an issuer, plus a base
 * class that holds the claim type and value type every derived step writes. Derived classes
 * implement only Run, and their duplicate checks go through the overridable three-argument
 * HasClaim.
 */
using System;
using System.Security.Claims;

namespace Velletec.Security.Authentication.Claims
{
    public interface IClaimAction
    {
        string ClaimType { get; }
        string ValueType { get; }

        void Run(ClaimsIdentity identity, IIdentityToken token, string issuer);
    }

    public abstract class ClaimAction : IClaimAction
    {
        public string ClaimType { get; }
        public string ValueType { get; }

        protected ClaimAction(string claimType, string valueType)
        {
            // Both values are required, so every action has a fixed claim type and value type from
            // construction on.
            ClaimType = claimType ?? throw new ArgumentNullException(nameof(claimType));
            ValueType = valueType ?? throw new ArgumentNullException(nameof(valueType));
        }

        public abstract void Run(ClaimsIdentity identity, IIdentityToken token, string issuer);

        protected void AddClaim(ClaimsIdentity identity, string value, string issuer)
        {
            identity.AddClaim(new Claim(ClaimType, value, ValueType, issuer));
        }

        protected bool HasClaim(ClaimsIdentity identity, string value)
        {
            return HasClaim(identity, ClaimType, value);
        }

        /// <summary>
        /// This is the virtual hook that decides what counts as a duplicate: by default a claim
        /// matches on type and value, and issuer and value type are not compared.
        /// </summary>
        protected virtual bool HasClaim(ClaimsIdentity identity, string type, string value)
        {
            return identity.HasClaim(type, value);
        }
    }
}
