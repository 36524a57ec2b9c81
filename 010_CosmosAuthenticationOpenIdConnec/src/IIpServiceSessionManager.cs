/*
 * Contract for creating or confirming a session for a signed-in identity.
 */
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cosmos.Authentication.OpenIdConnect;

public interface IIpServiceSessionManager
{
    Task EnsureSession(ClaimsIdentity identity);
}
