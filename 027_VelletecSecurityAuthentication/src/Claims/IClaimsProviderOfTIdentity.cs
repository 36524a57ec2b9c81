/*
 * Asynchronously supplies claims for an identity and issuer; because TIdentity is contravariant, a
 * provider for a base type also serves derived types.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Claims
{
    public interface IClaimsProvider<in TIdentity>
    {
        Task<IEnumerable<Claim>> GetAsync(TIdentity identity, string issuer);
    }
}
