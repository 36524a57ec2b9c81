/*
 * A principal creator whose initial claims always come from the one provider given at
 * construction. parameters.ClaimsProviderFactory is ignored, though the claim actions and
 * claim-type settings in the parameters still apply.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Velletec.Security.Authentication.Claims;

namespace Velletec.Security.Authentication.Principal
{
    public class CustomPrincipalCreator : AbstractPrincipalCreator
    {
        private readonly IClaimsProvider _claimsProvider;

        public CustomPrincipalCreator(IClaimsProvider claimsProvider)
        {
            _claimsProvider = claimsProvider ?? throw new ArgumentNullException(nameof(claimsProvider));
        }

        protected override Task<IEnumerable<Claim>> GetClaimsAsync(IIdentityToken token, CreatePrincipalParameters parameters, string issuer)
        {
            return _claimsProvider.GetAsync(token, issuer);
        }
    }
}
