/*
 * Removes every claim of one type from the identity; the token, the issuer and the value type play
 * no part.
 */
using System.Linq;
using System.Security.Claims;

namespace Velletec.Security.Authentication.Claims
{
    public class DeleteClaimAction : ClaimAction
    {
        public DeleteClaimAction(string claimType)
            : base(claimType, ClaimValueTypes.String)
        {
        }

        public override void Run(ClaimsIdentity identity, IIdentityToken token, string issuer)
        {
            // Matches are copied to a list first so that removing claims does not alter the
            // sequence being enumerated. The false result from TryRemoveClaim is ignored.
            foreach (var claim in identity.FindAll(ClaimType).ToList())
            {
                identity.TryRemoveClaim(claim);
            }
        }
    }
}
