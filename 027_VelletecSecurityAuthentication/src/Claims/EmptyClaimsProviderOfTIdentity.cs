/*
 * Generic counterpart of the empty provider: it returns a completed task with no claims for any
 * identity, and there is one shared Instance per closed TIdentity type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Claims
{
    public class EmptyClaimsProvider<TIdentity> : IClaimsProvider<TIdentity>
    {
        public static IClaimsProvider<TIdentity> Instance { get; } = new EmptyClaimsProvider<TIdentity>();

        public Task<IEnumerable<Claim>> GetAsync(TIdentity identity, string issuer)
        {
            return Task.FromResult(Enumerable.Empty<Claim>());
        }
    }
}
