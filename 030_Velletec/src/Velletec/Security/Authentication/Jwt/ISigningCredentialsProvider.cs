using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Provides signing credentials for <see cref="IJwtCreator"/>.
/// </summary>
public interface ISigningCredentialsProvider
{
    /// <summary>
    /// Creates an asynchronous operation that gets signing credentials.
    /// </summary>
    /// <returns>A <see cref="Task{TResult}"/> representing the signing credentials asynchronous operation.</returns>
    Task<Microsoft.IdentityModel.Tokens.SigningCredentials> GetSigningCredentialsAsync();
}
