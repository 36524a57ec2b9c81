/*
 * Adds one claim whose value a caller-supplied function computes from the token. Empty results are
 * skipped, and so are values the identity already carries for that claim type.
 */
using System;
using System.Security.Claims;

namespace Velletec.Security.Authentication.Claims
{
    public class CustomClaimAction : ClaimAction
    {
        /// <summary>
        /// The value type defaults to plain string.
        /// </summary>
        public CustomClaimAction(string claimType, Func<IIdentityToken, string> valueResolver)
            : this(claimType, ClaimValueTypes.String, valueResolver)
        {
        }

        public CustomClaimAction(string claimType, string valueType, Func<IIdentityToken, string> valueResolver)
            : base(claimType, valueType)
        {
            ValueResolver = valueResolver ?? throw new ArgumentNullException(nameof(valueResolver));
        }

        private Func<IIdentityToken, string> ValueResolver { get; }

        public override void Run(ClaimsIdentity identity, IIdentityToken token, string issuer)
        {
            var value = ValueResolver.Invoke(token);

            // A resolver that returns null or an empty string adds nothing, so returning null is
            // how a resolver reports that there is no value.
            if (string.IsNullOrEmpty(value) || HasClaim(identity, value))
            {
                return;
            }

            var claim = new Claim(ClaimType, value, ValueType, issuer);

            identity.AddClaim(claim);
        }
    }
}
