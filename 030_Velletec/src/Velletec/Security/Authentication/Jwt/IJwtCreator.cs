using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Creates JWTs.
/// </summary>
public interface IJwtCreator
{
    /// <summary>
    /// Creates an asynchronous operation that creates a JWT.
    /// </summary>
    /// <returns>A <see cref="Task{String}"/> representing the asynchronous operation.</returns>
    public Task<string> CreateAsync();
}
