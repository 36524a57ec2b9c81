using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Provides validation keys for JWT verification.
/// </summary>
public interface IValidationKeysProvider
{
    /// <summary>
    /// Creates an asynchronous operation that gets validation keys.
    /// </summary>
    /// <returns>A <see cref="Task{TResult}"/> representing the validation keys asynchronous operation.</returns>
    Task<IEnumerable<SecurityKey>> GetValidationKeysAsync();
}
