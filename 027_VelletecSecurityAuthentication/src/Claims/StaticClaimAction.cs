/*
 * Adds a fixed, prebuilt claim to the identity unless a claim with the same type and value is
 * already there.
 */
using System.Security.Claims;

namespace Velletec.Security.Authentication.Claims
{
    public class StaticClaimAction : ClaimAction
    {
        public StaticClaimAction(Claim claim)
            : base(claim.Type, claim.ValueType)
        {
            Claim = claim;
        }

        private Claim Claim { get; }

        public override void Run(ClaimsIdentity identity, IIdentityToken token, string issuer)
        {
            if (HasClaim(identity, Claim.Value))
            {
                return;
            }

            // The claim keeps its own issuer; the issuer and the token passed to Run are not used.
            identity.AddClaim(Claim);
        }
    }
}
