/*
 * Contract for turning an identity token, creation parameters and an issuer into a ClaimsPrincipal
 * asynchronously.
 */
using System.Security.Claims;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Principal
{
    public interface IPrincipalCreator
    {
        Task<ClaimsPrincipal> CreateAsync(IIdentityToken token, CreatePrincipalParameters parameters, string issuer);
    }
}
