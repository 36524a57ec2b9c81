/*
 * A claims provider for identity tokens that returns a completed task with no claims, whatever
 * token or issuer it receives. Instance is a shared, ready-made object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Claims
{
    public class EmptyClaimsProvider : IClaimsProvider, IClaimsProvider<IIdentityToken>
    {
        public static IClaimsProvider Instance { get; } = new EmptyClaimsProvider();

        public Task<IEnumerable<Claim>> GetAsync(IIdentityToken identity, string issuer)
        {
            return Task.FromResult(Enumerable.Empty<Claim>());
        }
    }
}
